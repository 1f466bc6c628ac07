using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace WelmeRa {
	/// <summary>
	/// Static replacement for Unity's PlayerPrefs: values live in one in-memory Properties table,
	/// are read from the newest save file at load, and are written by a background thread to two
	/// files in turn so one older copy always remains.
	/// </summary>
	public static class PlayerPrefs
	{
		private static bool SAVE_AS_JSON = false;

		/// <summary>
		/// Every getter and setter works on this table alone; nothing reaches disk until Flush or
		/// immediateFlush copies it for the save thread.
		/// </summary>
		private static Properties m_oProperties = new Properties();

		//Did the app launch this session
		private static bool m_AppLaunched = false;

		//the flag for whether we've finished loading
		private static bool ms_bLoaded = false;

		//This is a helper field to get a high resolution time during serialization and saving of playerdata.
		private static System.Diagnostics.Stopwatch ms_oStopwatch = new System.Diagnostics.Stopwatch();

		//Path of the playerPrefs debug file
		public static readonly string logFilename = UnityEngine.Application.persistentDataPath + "/playerPrefsDebugLog.txt";

		//Error state of the save file handling
		public static bool DiskFull { get; private set;}
		public static bool FileError { get; private set;}

		public static bool DisableLoading { get; set; }
		public static bool DisableSaving { get; set; }

		/// <summary>
		/// 保存先ファイルに触るときはこのロックを使用してください
		/// </summary>
		public static object SaveLock { get; private set; } = new object();

		public delegate void DeferredLoadDelegate();
		private static DeferredLoadDelegate m_oDeferredLoadDelegates;

		private static List<PlayerPrefsSaveErrorEvent> ms_oSaveErrorEvents = new List<PlayerPrefsSaveErrorEvent>();

		//temporary hash table for serializing player prefs (reduces GC creation)
		private static Hashtable playerSerializedPrefsHashtable = new Hashtable();

		//thread objects for serializing and saving player prefs outside of unity's main thread
		private static Thread ms_pSaveThread = null;
		/// <summary>
		/// Wakes the save thread early; without a Set the thread still polls about once a second.
		/// </summary>
		private static AutoResetEvent ms_pResetEvent = null;
		/// <summary>
		/// Signalled by the save thread when a synchronous save ends, so immediateFlush can block
		/// until the write is done.
		/// </summary>
		private static AutoResetEvent ms_pSaveFinishedEvent = null;
		/// <summary>
		/// Guards the save request flags and the hand-off of the cloned hashtable between the game
		/// thread and the save thread.
		/// </summary>
		private static object ms_pLock = new object();

		//controls synchronous saves
		private static bool ms_bSyncSave = false;

		//controls termination of save thread
		private static bool ms_bContinueSaveThread = true;

		//flag to request that a save happens
		private static bool ms_bSaveRequested = false;

		//the time of the last save, allows a max of one save per second.
		private static System.DateTime ms_pLastSaveTime = System.DateTime.MinValue;

		//Splunk event data reporting option. Disabled by default.
		public static bool SplunkEventReporting { get; set; }

		//---
		//*For native files saving locally (iPhone and Android)
		//**allowing two files for backup, these are the filenames on disk
		private static readonly string[] aFileNames = { "PlayerPrefs1.dat", "PlayerPrefs2.dat" };
		
		//---
		//*To lift local data into Documents Directory (iPhone only)
		//**unused file names from the old system, for migrating data
		private static readonly string[] aOldFileNames = { "PlayerPrefs.txt", "PlayerPrefs2.txt" };

		//The direcotry for putting the files, set by Application.persistentDataPath
		private static string ms_sDataPath = null;

		//the currently active save file, for alternating saves
		private static int nCurrentFile = -1;

		//string key to store our unique userID so that we can check correct settings
		private static string m_sUserIDKey = "UserIDKey";


		//Static constructor: registers the update with the ZProcessor.
		static PlayerPrefs()
		{
			// Update must run each frame so queued save errors reach ZEventSystem on the main
			// thread.
			ZProcessor.Register( Update );
		}

		/// <summary>
		/// Loads the the values from disk and the platform's data store. Auto-called on first playerPref call if necessary.
		/// </summary>
		public static void Load()
		{
			// Load runs once; later calls do nothing, so a second call never starts a second save
			// thread.
			if( !ms_bLoaded )
			{
				ms_sDataPath = UnityEngine.Application.persistentDataPath;
				if( !DisableLoading )
				{
					// Reads the newest readable file; if none can be read the table ends up
					// cleared with only the user ID set.
					LoadAndDeserialize();
					// Debug menu keys may be in an older file, so they are removed from the live
					// table as well as at save time.
					RemoveDebugMenuKeys( m_oProperties.GetHashtable() );
				}

				//> Checks UUID...used to properly handle overwrites
				CheckUserID();

				//Setup listening for domain unloads
				AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;

				//start the save thread
				ms_pResetEvent = new AutoResetEvent( false );
				// The thread is started before ms_bLoaded is set, but saveNow returns early until
				// the flag is true, so no save can run on a half-loaded state.
				ms_pSaveThread = new Thread( SaveThread );
				// The default domain of .NET never unloads, so the handler above never stops this
				// thread; as a background thread it ends with the process.
				ms_pSaveThread.IsBackground = true;
				ms_pSaveFinishedEvent = new AutoResetEvent( false );
				ms_pSaveThread.Start();

				ms_bLoaded = true;

				//call our deferred delegates
				if( m_oDeferredLoadDelegates != null )
				{
					// Deferred callbacks run only after ms_bLoaded is true, so a callback that
					// calls ExecuteAfterLoad again runs at once and is not queued and lost.
					m_oDeferredLoadDelegates();
					m_oDeferredLoadDelegates = null;
				}
			}
		}

		//ZProcessor update
		static void Update()
		{
			//SaveGame.Process is a dependency as it can schedule its own save
			SaveGame.Process();

			//raise the queued save error events
			if( ms_oSaveErrorEvents.Count > 0 )
			{
				// Save errors are added from the save thread, so the list must be locked while it
				// is raised and cleared here.
				lock( ms_oSaveErrorEvents )
				{
					foreach( PlayerPrefsSaveErrorEvent evt in ms_oSaveErrorEvents )
					{
						ZEventSystem.Raise( evt );
					}
					ms_oSaveErrorEvents.Clear();
				}
			}
		}
		
		//// Properties ////
		public static Properties GetProperties()
		{
			return m_oProperties;
		}

		/// <summary>
		/// Returns true if the PlayerPrefs contains an entry with the given key.
		/// </summary>
		/// <param name="key">Key.</param>
		public static bool HasKey( string key )
		{
			return( m_oProperties.ContainsKey( key ) );
		}

		/// <summary>
		/// Returns set of all keys
		/// </summary>
		public static IEnumerable<string> GetKeys()
		{
			return m_oProperties.Keys.Cast<string>();
		}
		
		/// <summary>
		/// Removes the given key from PlayerPrefs if it exists.
		/// </summary>
		public static void Remove( string key )
		{
			m_oProperties.Remove( key );
		}

		/// <summary>
		/// Sets the value of the preference identified by key.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public static void SetString( string key, string value )
		{
			CheckKey( key );
			if( value == null )
			{
				// A null value is stored as an empty string, so GetString returns "" instead of
				// null after it.
				m_oProperties[ key ] = string.Empty;
				return;
			}
			m_oProperties[ key ] = value;
		}
		
		/// <summary>
		/// Sets the value of the preference identified by key.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public static void SetInt( string key, int value )
		{
			CheckKey( key );
			m_oProperties[ key ] = value;
		}
	
		public static void MaxInt( string key, int value )
		{
			// A missing key reads as 0, so a negative value never creates the key.
			if( GetInt( key ) < value ) 
			{
				CheckKey( key );
				SetInt( key, value );
			}
		}

		public static int AddInt( string key, int value )
		{
			CheckKey( key );
			// Missing keys start from 0; the sum is not checked, so int.MaxValue plus 1 wraps to
			// int.MinValue.
			int total = GetInt( key ) + value;
			SetInt( key, total );
			// We return the new total as a convenience because it's probably most common
			// for code that adds a value to check for an increased total.
			return total;
		}

		/// <summary>
		/// Sets the value of the preference identified by key.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public static void SetFloat( string key, float value )
		{
			CheckKey( key );
			m_oProperties[ key ] = value;
		}
		
		/// <summary>
		/// Sets the value of the preference identified by key.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public static void SetBool( string key, bool value )
		{
			CheckKey( key );
			m_oProperties[ key ] = value;
		}

		public static void SetBytes( string sKey, byte[] aBytes )
		{
			CheckKey( sKey );
			m_oProperties[ sKey ] = aBytes;
		}

		
		/// <summary>
		/// Returns the value corresponding to key in the preference file if it exists.
		/// </summary>
		/// <param name="key">Key.</param>
		public static string GetString( string key )
		{
			if( HasKey( key ) )
			{
				// A direct cast; a key holding another type throws InvalidCastException.
				return( string )( m_oProperties[ key ] );
			}
			return null;
		}
		
		/// <summary>
		/// Returns the value corresponding to key in the preference file if it exists.
		/// </summary>
		/// <param name="key">Key.</param>
		public static string GetString( string key, string defaultValue )
		{
			if( HasKey( key ) )
			{
				return GetString( key );
			}
			CheckKey( key );
			SetString( key, defaultValue );
			return defaultValue;
		}
		
		/// <summary>
		/// Converts a stored value to an integer, returning the default for null.
		/// </summary>
		/// <param name="parsedInt">Stored value.</param>
		private static int getInt( object parsedInt, int nDefault )
		{
			if( parsedInt == null ) return nDefault;

			// Values read back from a save file may come as double, string or bool, so all are
			// turned into int here.
			if( parsedInt is int )
			{
				return (int)parsedInt;
			}
			else if( parsedInt is double )
			{
				// Convert.ToInt32 rounds to the nearest even integer, so 2.5 gives 2 and 3.5 gives
				// 4.
				return System.Convert.ToInt32( parsedInt );
			}
			else if( parsedInt is string )
			{
				int nValue;
				double dValue;

				// A string that is neither an int nor a number gives 0 from the failed TryParse;
				// "2.6" fails as int and rounds to 3.
				if( !int.TryParse( ( (string)parsedInt ), out nValue ) && double.TryParse( ( (string)parsedInt ), out dValue ) )
				{
					nValue = Mathf.RoundToInt( (float)dValue );
				}

				return nValue;
			}
			else if( parsedInt is bool )
			{
				return ( (bool)parsedInt ) ? 1 : 0;
			}

			// Any other stored type, such as float or byte[], makes GetInt throw.
			throw new System.Exception( "Invalid value for integer" );
		}

		public static int GetInt( string key )
		{
			if( HasKey( key ) )
			{
				// The default given here is never used, since the key is already known to exist.
				return getInt( m_oProperties[ key ], 0 );
			}
			return 0;
		}
		
		/// <summary>
		/// Returns the value corresponding to key in the preference file if it exists.
		/// </summary>
		/// <param name="key">Key.</param>
		public static int GetInt( string key, int defaultValue )
		{
			if( HasKey( key ) )
			{
				// The default overloads also write the default into the table when the key is
				// missing, so a later read without a default returns it.
				return GetInt( key );
			}
			CheckKey( key );
			SetInt( key, defaultValue );
			return defaultValue;
		}
	
		/// <summary>
		/// Returns the value corresponding to key in the preference file if it exists.
		/// </summary>
		/// <param name="key">Key.</param>
		public static float GetFloat( string key )
		{
			if( HasKey( key ) )
			{
				// Only a boxed float unboxes here; a value stored as double or int throws
				// InvalidCastException.
				return( float )( m_oProperties[ key ] );
			}
			return 0.0F;
		}
		
		/// <summary>
		/// Returns the value corresponding to key in the preference file if it exists.
		/// </summary>
		/// <param name="key">Key.</param>
		public static float GetFloat( string key, float defaultValue )
		{
			if( HasKey( key ) )
			{
				return GetFloat( key );
			}
			CheckKey( key );
			SetFloat( key, defaultValue );
			return defaultValue;
		}
		
		/// <summary>
		/// Returns the value corresponding to key in the preference file if it exists.
		/// </summary>
		/// <param name="key">Key.</param>
		public static bool GetBool( string key )
		{
			// A direct unbox, so a key holding an int or string throws instead of returning false.
			return HasKey( key ) && ( bool )( m_oProperties[ key ] );
		}
		
		/// <summary>
		/// Returns the value corresponding to key in the preference file if it exists.
		/// </summary>
		/// <param name="key">Key.</param>
		public static bool GetBool( string key, bool defaultValue )
		{
			if( HasKey( key ) )
			{
				return GetBool( key );
			}
			CheckKey( key );
			SetBool( key, defaultValue );
			return defaultValue;
		}

		public static byte[] GetBytes( string sKey )
		{
			if( HasKey( sKey ) )
			{
				return (byte[])m_oProperties[ sKey ];
			}

			return null;
		}

		//generalized use
		public static object GetObject( string key, object defaultValue )
		{
			if( !HasKey( key ) ) return defaultValue;
			return m_oProperties[ key ];
		}

		/// <summary>
		/// Removes key and its corresponding value from the preferences.
		/// </summary>
		/// <param name="key">Key.</param>
		public static void DeleteKey( string key )
		{
			if( HasKey( key ) )
			{	
				m_oProperties.Remove( key );
				// Flush is only asked for when a key was actually removed, since deleting a
				// missing key changes nothing.
				Flush();
			}
		}
		
		/// <summary>
		/// Removes all keys and values from the preferences. Use with caution.
		/// </summary>
		public static void ClearAll()
		{
			m_oProperties.Clear();
			// The user ID is written back at once, so the table is never left without it after a
			// clear.
			SaveUserID();
		}

		//Immediate save for critical data, so that a possible restart doesn't have adverse effects.
		//Waits for the save to finish before returning.
		//Note: only use this when it's critical to wait for the flush to finish
		public static void immediateFlush()
		{
			if( ms_bLoaded )
			{
				lock( ms_pLock )
				{
					ms_bSaveRequested = true;
					ms_bSyncSave = true;
					// The save thread gets a clone taken under the lock, so later changes on the
					// game thread don't alter the data being written.
					playerSerializedPrefsHashtable = (Hashtable)m_oProperties.GetHashtable().Clone();

					//reset the flag and set the event that is waiting on the save thread
					ms_pSaveFinishedEvent.Reset();
					ms_pResetEvent.Set();
				}

				//wait for a signal from the save thread
				ms_pSaveFinishedEvent.WaitOne();
			}
		}

		/// <summary>
		/// Requests a save of the current settings to disk, done by the save thread.
		/// </summary>
		public static void Flush ()
		{
			// Only the dirty flag triggers a save; a change that leaves dirty unset is not saved
			// by Flush.
			if( !m_oProperties.dirty )
			{
				return;
			}

			lock( ms_pLock )
			{
				ms_bSaveRequested = true;
				// Flush doesn't wake the thread; the write happens at its next poll, at most one
				// per second.
				playerSerializedPrefsHashtable = (Hashtable)m_oProperties.GetHashtable().Clone();
				m_oProperties.dirty = false;
			}
		}

		/// <summary>
		/// Adds a method delegate to be executed after player prefs are finished loading. If they are loaded by the time this is called, the method will be
		/// executed immediately.
		/// </summary>
		/// <param name="oDeferredLoadDelegate"></param>
		public static void ExecuteAfterLoad( DeferredLoadDelegate oDeferredLoadDelegate )
		{
			if( ms_bLoaded )
			{
				oDeferredLoadDelegate();
			}
			else
			{
				// Queued until Load runs; CancelExecution removes one entry from this multicast
				// delegate.
				m_oDeferredLoadDelegates += oDeferredLoadDelegate;
			}
		}

		/// <summary>
		/// Removes a method delegate that was to be executed after player prefs were finished loading. The execution of this delegate will be
		/// cancelled if it is not already executed.
		/// </summary>
		/// <param name="oDeferredLoadDelegate"></param>
		public static void CancelExecution( DeferredLoadDelegate oDeferredLoadDelegate )
		{
			m_oDeferredLoadDelegates -= oDeferredLoadDelegate;
		}

		//Handler for stopping the save thread when the domain unloads
		private static void CurrentDomain_DomainUnload( object sender, System.EventArgs e )
		{
			// The flag is cleared before the event is set, so the woken thread leaves its loop and
			// Join returns.
			ms_bContinueSaveThread = false;
			ms_pResetEvent.Set();
			ms_pSaveThread.Join();
			ms_pSaveThread = null;
		}

		private static void SetFileError( string sError )
		{
			FileError = true;
			// DiskFull is only ever set, never cleared, once any file error is seen.
			if( ZFileUtils.IsDiskFull( sError ) ) DiskFull = true;
			zApplication.ShowSaveGameError();
		}
		//---

		//---actually perform the write
		private static void saveNow()
		{
			if( !ms_bLoaded || DisableSaving ) return;

			Hashtable playerSerializedPrefs = null;

			lock( ms_pLock )
			{
				//if the hashtable has already been flushed, then we're done here
				if( playerSerializedPrefsHashtable == null )
				{
					return;
				}

				//get the serialized data and null the hashtable so we don't repeat the save
				playerSerializedPrefs = playerSerializedPrefsHashtable;
				playerSerializedPrefsHashtable = null;
			}

			try 
			{
				//remove debug keys before saving
				RemoveDebugMenuKeys( playerSerializedPrefs );

				//serialize
				byte[] aData = SaveGame.Serialize( playerSerializedPrefs );

				// Each save goes to the file not written last time, so a failure harms only that
				// copy and the other one stays loadable.
				string sSaveFile = GetNextSaveFile();
				// The data is written to a temp file first and only renamed into place after the
				// write succeeds, so a half-written file never takes the save file's name.
				string sTmpFile = sSaveFile + ".tmp";

				string sError = ZFileUtils.CreatePath( ms_sDataPath );
				if( sError != null )
				{
					AddSaveErrorEvent( "Failed to create directory: " + ms_sDataPath, sError );
					SetFileError( sError );
					return;
				}

				ms_oStopwatch.Reset();
				ms_oStopwatch.Start();

				sError = ZFileUtils.DeleteFile( sTmpFile );
				if( sError != null )
				{
					AddSaveErrorEvent( "Failed to delete temp file: " + sTmpFile, sError );
					SetFileError( sError );
					return;
				}

				sError = ZFileUtils.SaveFile( sTmpFile, aData );
				if( sError != null )
				{
					AddSaveErrorEvent( "Failed to write temp file: " + sTmpFile, sError );
					SetFileError( sError );
					return;
				}

				if( DebugMenu.GetBool( "SaveFile/LogPlayerPrefs", false ) )
				{
				}

				//remove the old file
				sError = ZFileUtils.DeleteFile( sSaveFile );
				if( sError != null )
				{
					AddSaveErrorEvent( "Failed to delete old file: " + sSaveFile, sError );
					SetFileError( sError );
					return;
				}

				//rename the temp file to our new file (overwrite)
				sError = ZFileUtils.RenameFile( sTmpFile, sSaveFile );
				if( sError != null )
				{
					AddSaveErrorEvent( "Failed to rename file: " + sTmpFile + " to " + sSaveFile, sError );
					SetFileError( sError );
					return;
				}

				ms_oStopwatch.Stop();

				//report save time to Splunk
				if( SplunkEventReporting )
				{
					// Size is in bytes, time in milliseconds, covering the temp write, the delete
					// and the rename.
					Hashtable evt = new Hashtable();
					evt.Add( "command", "SaveFile" );
					evt.Add( "size", aData.Length );
					evt.Add( "time", (int)ms_oStopwatch.ElapsedMilliseconds );
					
					ZSplunk.Event( "SaveGame", ZDeviceInfo.DeviceID, evt );
				}
			}
			catch( System.Exception exception )
			{
				UnityEngine.Debug.LogException( exception );
				SetFileError( exception.Message );
				
				//compile error string
				string sException = exception.GetType().ToString() + " -> " + exception.Message;

				System.Exception inner = exception.InnerException;
				if( inner != null && inner.Message != null )
				{
					sException = sException + " | " + inner.GetType().ToString() + " -> " + inner.Message;
				}

				SaveGame.ReportError( "save", sException );
				
				//notify game
				AddSaveErrorEvent( "Exception occurred:", sException );
			}
		}
		//---
		
		//The error event is queued here and raised over ZEventSystem on the next ZProcessor update.
		private static void AddSaveErrorEvent( string sText, string sError )
		{
			// Only queued here; the event is raised on the main thread by Update.
			string sMessage = sText + "\n" + sError;
			
			UnityEngine.Debug.LogError( "PlayerPrefs Save Error: " + sMessage );
			
			//notify game
			PlayerPrefsSaveErrorEvent evt = new PlayerPrefsSaveErrorEvent( sMessage );
			lock( ms_oSaveErrorEvents )
			{
				ms_oSaveErrorEvents.Add( evt );
			}
		}

		//---
		// Get the filename of the old style local defitions
		private static string GetOldFileName( int nIndex )
		{
			string sFile = string.Format( "{0}/{1}", ms_sDataPath, aOldFileNames[ nIndex ] );
			return sFile;
		}

		//---
		// Get the filename of a new local filename
		private static string GetNewFileName( int nIndex )
		{
			string sFile = string.Format( "{0}/{1}", ms_sDataPath, aFileNames[ nIndex ] );
			return sFile;
		}

		//---
		//checks the last write time for the save files, returns the oldest one
		private static int GetOldestSaveFile()
		{
			string sFilename0 = GetNewFileName( 0 );
			string sFilename1 = GetNewFileName( 1 );
			bool bFileExists0 = File.Exists( sFilename0 );
			bool bFileExists1 = File.Exists( sFilename1 );

			int nFile = 0;

			if( bFileExists0 && bFileExists1 )
			{
				System.DateTime pWriteTime0;
				System.DateTime pWriteTime1;

				ZFileUtils.GetLastWriteTime( sFilename0, out pWriteTime0 );
				ZFileUtils.GetLastWriteTime( sFilename1, out pWriteTime1 );

				// On equal times file 0 counts as older and is written next.
				nFile = ( pWriteTime0 <= pWriteTime1 ) ? 0 : 1;
			}
			else if( bFileExists1 )
			{
				nFile = 1;
			}

			return nFile;
		}

		//---
		//Get next save file
		private static string GetNextSaveFile()
		{
			// On the first save, the older file on disk is overwritten, keeping the newer one as
			// the backup.
			if( nCurrentFile == -1 )
			{
				nCurrentFile = GetOldestSaveFile();
			}
			else
			{
				// Alternates the index 0, 1, 0, 1 after the first choice.
				nCurrentFile = 1 - nCurrentFile;
			}

			return GetNewFileName( nCurrentFile );
		}

		//---
		//Get the most recent playerprefs save file (where we should load from).
		//To support legacy format we check all four files and compare their datetimes, and pick the one
		//with the most recent date time.
		private static string GetNewestLoadFile()
		{
			// The two old file names are included so data from them is still loaded before any
			// save in the new format.
			string[] aPossibleFiles = new[] { GetOldFileName( 0 ), GetOldFileName( 1 ), GetNewFileName( 0 ), GetNewFileName( 1 ) };

			string sChosenFile = GetNewFileName( 0 ); //default, even if it doesn't exist
			System.DateTime pWriteTime = System.DateTime.MinValue;
			foreach( string sFile in aPossibleFiles )
			{
				if( File.Exists( sFile ) )
				{
					System.DateTime pFileWriteTime;
					ZFileUtils.GetLastWriteTime( sFile, out pFileWriteTime );

					// Strict greater-than: on a tie the earlier entry in the list is kept.
					if( pFileWriteTime > pWriteTime )
					{
						pWriteTime = pFileWriteTime;
						sChosenFile = sFile;
					}
				}
			}

			return sChosenFile;
		}

		//Save on the other thread, constantly checking if a save was requested
		private static void SaveThread()
		{
			do
			{
				int nMillisec = 1000;

				if( ms_bSaveRequested )
				{
					lock( ms_pLock )
					{
						System.TimeSpan tsElapsedTime = System.DateTime.Now - ms_pLastSaveTime;

						int nElapsedMillisec = (int)tsElapsedTime.TotalMilliseconds;
						// Waits only for what's left of the one second since the last save; for
						// example 300 ms after a save it waits 700 ms, and never less than 1 ms.
						nMillisec = Mathf.Clamp( 1000 - nElapsedMillisec, 1, 1000 );
					}
				}

				// A synchronous save skips the wait, so immediateFlush is not held up by the one
				// second limit.
				if( !ms_bSyncSave )
				{
					ms_pResetEvent.WaitOne( nMillisec );
				}

				if( !ms_bSaveRequested ) continue;

				bool bLocalSyncSave = false;

				lock( ms_pLock )
				{
					if( !ms_bSyncSave )
					{
						//force a max flush of once every one second
						System.TimeSpan tsElapsedTime = System.DateTime.Now - ms_pLastSaveTime;
						// Here continue jumps to the while condition and the request stays set, so
						// the save is tried again on the next pass.
						if( tsElapsedTime.TotalSeconds < 1.0 ) continue;
					}

					bLocalSyncSave = ms_bSyncSave;
					ms_bSyncSave = false;
					ms_bSaveRequested = false;
				}

				//hold the save file lock while writing
				lock( SaveLock )
				{
					saveNow();
				}

				// The time is set even when saveNow failed or returned early, so failed saves
				// count toward the one second limit.
				ms_pLastSaveTime = System.DateTime.Now;

				//if this is a sync save, then notify
				if( bLocalSyncSave )
				{
					// Set after every synchronous request, even when saveNow failed or skipped the
					// write, so immediateFlush never waits forever.
					ms_pSaveFinishedEvent.Set();
				}
			} while( ms_bContinueSaveThread );	
		}
		//---

		//This function loads the data from the newest file on disk; unreadable or corrupted files are deleted
		//and the next newest file is tried
		private static void LoadAndDeserialize()
		{
			string previousFile = null;

			while( true )
			{
				//grab newest file on disk
				string sFileToLoad = GetNewestLoadFile();

				//prevent infinite loop by checking to make sure the file is different than last time
				if( sFileToLoad == previousFile )
				{
					ClearAll();
					return;
				}
				previousFile = sFileToLoad;

				if( !File.Exists( sFileToLoad ) )
				{
					ClearAll();
					return;
				}

				byte[] aData;
				string sError = ZFileUtils.ReadFileBytes( sFileToLoad, out aData );
				if( aData == null )
				{
					SaveGame.ReportError( "load", sError );
					// An unreadable file is deleted, so the next pass picks the next newest one.
					ZFileUtils.DeleteFile( sFileToLoad );
					continue;
				}
					
				sError = SaveGame.Deserialize( m_oProperties.GetHashtable(), aData );

				//done
				if( sError == null )
				{
					//add the playerprefs debug menu item
					DebugMenu.AddAction( "SaveFile/" + Path.GetFileName(sFileToLoad), null, null, true );
					DebugMenu.AddAction( "SaveFile/Email DebugLog", emailDebugLog, null, true );
					DebugMenu.AddBool( "SaveFile/LogPlayerPrefs", false, null, true );
					
					if( DebugMenu.GetBool( "SaveFile/LogPlayerPrefs", false ) )
					{
					}

					break;
				}
				
				//delete any corrupted file
				SaveGame.ReportError( "deserialize", sError );
				// Deserialize may have put partial data into the table, so it is cleared before
				// the next file is tried.
				ClearAll();
				ZFileUtils.DeleteFile( sFileToLoad );
			}
		}

		//public so that the version number can be accessed in SaveGame
		public static byte[] GetData() 
		{
			lock( ms_pLock )
			{
				// Serializes the live table, not a snapshot, so changes made on other threads are
				// not covered by this lock.
				byte[] aResult = SaveGame.Serialize( m_oProperties.GetHashtable() );
				
				return aResult;
			}
		}

		//Callbacks
		public static void onSaveDataChanged( string sMsg )
		{
			if( DebugMenu.GetBool( "SaveFile/LogPlayerPrefs", false ) )
			{
			}
		}

		public static void onAppLaunched()
		{
			if( !m_AppLaunched )
			{
				m_AppLaunched = true;
				if( DebugMenu.GetBool( "SaveFile/LogPlayerPrefs", false ) )
				{
				}
			}
		}

		public static void onAppPaused( bool bPause )
		{
			if( DebugMenu.GetBool( "SaveFile/LogPlayerPrefs", false ) )
			{
			}
		}

		public static void onAppQuit()
		{
			if( DebugMenu.GetBool( "SaveFile/LogPlayerPrefs", false ) )
			{
			}
		}

		/// <summary>
		/// Emails the debug log in response to a debug menu request.
		/// </summary>
		private static void emailDebugLog( int n )
		{
			if( File.Exists( logFilename ) )
			{
				// Only the Android email composer is called here.
				Prime31.EtceteraAndroid.showEmailComposer( string.Empty, "PlayerPrefs Debug File", string.Empty, false, logFilename );
			}
		}

		/// <summary>
		/// Set a setting from key/value/type
		/// </summary>
		/// <param name="sKey">Key.</param>
		/// <param name="oValue">Value.</param>
		/// <param name="oValueType">Value type.</param>
		public static void SetValue( string sKey, object oValue, System.Type oValueType )
		{
			CheckKey( sKey );
			
			if( oValueType == typeof( string ) ) SetString( sKey, (string)oValue );
			else if( oValueType == typeof( int ) ) SetInt( sKey, (int)oValue );
			else if( oValueType == typeof( float ) ) SetFloat( sKey, (float)oValue );
			else if( oValueType == typeof( bool ) ) SetBool( sKey, (bool)oValue );
			else if( oValueType == typeof( byte[] ) ) SetBytes( sKey, (byte[])oValue );
		}
		
		/// <summary>
		/// Returns the value based on key/type/default
		/// </summary>
		/// <param name="sKey">Key.</param>
		/// <param name="oValueType">Value type.</param>
		/// <param name="oDefaultValue">Default value.</param>
		public static object GetValue( string sKey, System.Type oValueType, object oDefaultValue )
		{
			// The default must match the requested type; a null default for int, float or bool
			// throws on the unboxing cast.
			if( oValueType == typeof( string ) ) return GetString( sKey, (string)oDefaultValue );
			else if( oValueType == typeof( int ) ) return GetInt( sKey, (int)oDefaultValue );
			else if( oValueType == typeof( float ) ) return GetFloat( sKey, (float)oDefaultValue );
			else if( oValueType == typeof( bool ) ) return GetBool( sKey, (bool)oDefaultValue );
			else if( oValueType == typeof( byte[] ) ) return GetBytes( sKey ); // oDefaultValue is a 'param not used'
			else if( oValueType == typeof( object ) ) return GetObject( sKey, oDefaultValue );

			return null;
		}

		//key check hook, currently performs no checks
		private static void CheckKey( string sKey )
		{
		}

		//---
		//Debug Menu needs to be added by a key which must be removed from the save game hashtable
		private static void RemoveDebugMenuKeys( Hashtable oHT )
		{
			_RemoveDebugMenuKeysInternal(oHT);
		}

		private static void _RemoveDebugMenuKeysInternal( Hashtable oHT )
		{
			//collect the keys first, the table can't be modified while enumerating
			ArrayList oKeysToRemove = new ArrayList();
			
			foreach ( DictionaryEntry sEntry in oHT )
			{
				string sKey = (string)sEntry.Key;
				// Ordinal match, so only keys that start with exactly "DebugMenu/" are removed.
				if( sKey.StartsWith( "DebugMenu/", System.StringComparison.Ordinal ) ) oKeysToRemove.Add(sKey);
			}
			
			for( int n = 0; n < oKeysToRemove.Count; ++n )
			{
				object o = oKeysToRemove[ n ];
				oHT.Remove( o );
			}
		}
		//---

		//---PUBLIC INTERFACE
		//Unique userID stuff
		static string uniqueUserID
		{
			get { return zApplication.deviceID;}
		}

		//write
		static void SaveUserID()
		{
			PlayerPrefs.SetString( m_sUserIDKey, uniqueUserID );
			Flush();
		}

		public static string GetOrGenerateUniqueUserID()
		{
			string userID = PlayerPrefs.GetString( m_sUserIDKey );
			if( string.IsNullOrEmpty( userID ) == true )
			{
				// A new GUID is made only when no ID or an empty one is stored, and is flushed so
				// it persists.
				userID = System.Guid.NewGuid().ToString();
				//need to store into player prefs so we have something by the time someone requests a new user account.
				PlayerPrefs.SetString( m_sUserIDKey, userID );
				Flush();
			}
			return userID;
		}
		
		//check
		static void CheckUserID()
		{
			string sUUID = uniqueUserID;
			string sSaved = PlayerPrefs.GetString( m_sUserIDKey );
			// Only writes the device ID when no ID is stored; a stored different ID is kept.
			if( ( sSaved != sUUID ) && ( ( sSaved == null ) ) )
			{
				SaveUserID();
			}
		}
		//---
	}
}
