using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class PhotoUtils : MonoBehaviour
{
	public delegate void PhotoChooserResult( Texture2D photo, bool bCanceled, string sError );
	public delegate void PhotoSavedToAlbumCallback( bool bSuccess, string sMsg );
	public delegate void TakeScreenshotFinishedCallback();
	public delegate void TakeScreenshotDataCallback( byte[] pngData );

	public delegate void TakeScreenshotTextureCallback(Texture2D texture);
	
	public class CustomScreenShotInfo
	{
		public float m_fScaleOrthoSize = 1.0f;
		public List<GameObject> m_DisableForScreenshot = new List<GameObject>();
		
		public float m_fDesiredAspectRatio;
		public Camera m_Camera = null;
		public Vector3 m_WorldSpaceTopLeft;
		public Vector3 m_WorldSpaceBottomRight;
		public bool m_WorldSpaceDefined = false;
	}

	PhotoChooserResult m_PhotoChooserResultCallback = null;
	PhotoSavedToAlbumCallback m_SavePhotoToAlbumCallback = null;

	string m_SavePhotoFilename ="" ;					// temp filename for saving screenshot	 later in the callback

	bool  m_PhotoChooserActive = false;					// no concurrent photo choosers anymore

	TakeScreenshotFinishedCallback	m_pTakeScreenshotFinishedCallback					= null;
	TakeScreenshotDataCallback		m_pTakeScreenshotDataCallback						= null;
	TakeScreenshotTextureCallback	m_pTakeScreenshotTextureCallback					= null;
	byte[]							m_Screenshot										= null;
	Texture2D						m_Texture2D											= null;

	static bool						m_SaveErrorShown									= false;
	
	
	public static PhotoUtils Get {get;private set;}

	void OnEnable()
	{
		PhotoUtils.Get = this;
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent += OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.albumChooserSucceededEvent += OnAlbumChooserSucceeded;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent += OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.photoChooserSucceededEvent += OnAlbumChooserSucceeded;
	}

	void OnDisable()
	{
		PhotoUtils.Get = null;
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent -= OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.albumChooserSucceededEvent -= OnAlbumChooserSucceeded;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent -= OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.photoChooserSucceededEvent -= OnAlbumChooserSucceeded;
	}

	void Update()
	{
		checkScreenshotReady();
	}

	public void takePicture( PhotoChooserResult callback )
	{
		m_PhotoChooserResultCallback = callback;
		Prime31.EtceteraAndroid.promptToTakePhoto("temp_photo_selected.png");
	}

	public void startSelector( PhotoChooserResult callback, bool bAllowTakePicture = false )
	{
		if(m_PhotoChooserActive != false)
			return;

		m_PhotoChooserActive = true;
		m_PhotoChooserResultCallback = callback;

		RenrobexPlugin.StartKeepAliveService();

		ZAndroidPermissionsManager.CheckOrRequestPermission( "android.permission.READ_EXTERNAL_STORAGE",
            delegate(bool bSuccess) {
				if(bSuccess)
				{
					Prime31.EtceteraAndroid.promptForPictureFromAlbum("temp_photo_selected.png");
				}
				else
				{
					OnAlbumChooserCancelled();
				}
            }
        );
	}

	public void CancelPhotoChooser()
	{
		OnAlbumChooserCancelled();
	}

	public bool IsPhotoChooserActive()
	{
		return m_PhotoChooserActive;
	}


	// Various album chooser events
	void OnAlbumChooserCancelled()
	{
		RenrobexPlugin.StopKeepAliveService();

		if( m_PhotoChooserResultCallback != null )
		{
			m_PhotoChooserResultCallback( null, true, null );
			m_PhotoChooserResultCallback = null;
		}

		m_PhotoChooserActive = false;
	}

	void OnAlbumChooserError( string sError )
	{
		RenrobexPlugin.StopKeepAliveService();

		if( m_PhotoChooserResultCallback != null )
		{
			m_PhotoChooserResultCallback( null, true, sError );
			m_PhotoChooserResultCallback = null;
		}

		m_PhotoChooserActive = false;
	}

	IEnumerator reloadPhoto(string sResult)
	{
		if(m_PhotoChooserResultCallback != null)
		{
			Texture2D photo = null;

			if(sResult.Length > 0)
			{
				ZEventSystem.Raise(new ShowBusyDialogEvent(true,true,true));
				yield return new WaitForSeconds(0.1f);
				
				photo = loadTexture( sResult );
				
				ZEventSystem.Raise(new ShowBusyDialogEvent(false,true,true));
			}
			
			if(m_PhotoChooserResultCallback != null)
			{
				m_PhotoChooserResultCallback( photo, false, null );
				m_PhotoChooserResultCallback = null;
			}
			else
			{
				Destroy(photo);
			}
		}

		m_PhotoChooserActive = false;
	}

	void OnAlbumChooserSucceeded( string sResult )
	{
		if(!File.Exists(sResult))
		{
			OnAlbumChooserError("NotExists");
			
			return;
		}

		RenrobexPlugin.StopKeepAliveService();

		int maxHeadSize = zFriendFlixUser.getMaxHeadTextureSize();

		try
		{
			Vector2 originalSize = Prime31.EtceteraAndroid.getImageSizeAtPath(sResult);
			float fScale = Mathf.Min(1.0f, maxHeadSize/Mathf.Max(originalSize.x, originalSize.y) );
			
			Prime31.EtceteraAndroid.scaleImageAtPath(sResult, fScale); // max size for heads!
		}
		catch(Exception)
		{
			sResult = string.Empty;
		}
		finally
		{
			StartCoroutine( reloadPhoto(sResult) );
		}
	}

	public static void resizeTexture( int nTextureWidth, int nHeight, int nMaxDimension, out int nFinalTextureWidth, out int nFinalTextureHeight )
	{
		if( nTextureWidth > nMaxDimension || nHeight > nMaxDimension )
		{
			float fAspectRatio = (float)nTextureWidth / (float)nHeight;

			if( fAspectRatio > 1.0f )
			{
				nFinalTextureWidth = nMaxDimension;
				nFinalTextureHeight = (int)((float)nFinalTextureWidth / fAspectRatio);
			}
			else
			{
				nFinalTextureHeight = nMaxDimension;
				nFinalTextureWidth = (int)((float)nFinalTextureHeight * fAspectRatio);
			}
		}
		else
		{
			nFinalTextureWidth = nTextureWidth;
			nFinalTextureHeight = nHeight;
		}
	}

	public static Texture2D loadTexture( string sFilename )
	{
		byte[] textureData;
		ZFileUtils.ReadFileBytes(sFilename, out textureData);
		if( textureData != null )
		{
			Texture2D texture = new Texture2D( 1, 1 );
			texture.name = sFilename;
			texture.LoadImage( textureData );

			//create a copy to be sure there's a pixel readable map

			Texture2D copy = new Texture2D(texture.width,texture.height);
			Color[] colors = texture.GetPixels();
			copy.SetPixels(colors);
			copy.Apply();

			Destroy(texture);

			return copy;
		}

		return null;
	}

	public static void saveTextureWithTime( Texture2D texture, string sFilename, DateTime oFileTime, bool bAlwaysShowError=false )
	{
		byte[] textureData = null;

		try
		{
			textureData = texture.EncodeToPNG();
		}
		catch( UnityException )
		{
		}

		if( textureData != null)
		{
			string sDirectory = System.IO.Path.GetDirectoryName( sFilename );
			if( ZFileUtils.CreatePath( sDirectory )==null )
			{
				ZFileUtils.SaveFile( sFilename, textureData );
			}
		}
	}

	public static void saveTexture( Texture2D texture, string sFilename, bool bAlwaysShowError=false )
	{
		byte[] textureData = null;

		try
		{
			textureData = texture.EncodeToPNG();
		}
		catch( UnityException )
		{
		}

		if( textureData != null )
		{
			saveTexture( textureData, sFilename, bAlwaysShowError );
		}
	}

	public static void saveTexture( byte[] textureData, string sFilename, bool bAlwaysShowError=false )
	{
		string sDirectory = System.IO.Path.GetDirectoryName( sFilename );
		if( ZFileUtils.CreatePath( sDirectory )==null )
		{
			ZFileUtils.SaveFile( sFilename, textureData );
		}
	}


	public static bool IsImageLocallyStored( string sFilename )
	{
		return File.Exists( sFilename );
	}

	public static bool GetImageLastWriteTime( string sFilename, out DateTime oTime )
	{
		oTime = DateTime.MinValue;
		if( ZFileUtils.GetLastWriteTime( sFilename, out oTime )==null )
		{
			return true;
		}
		return false;
	}


	void checkScreenshotReady()
	{
		if( m_Screenshot != null )
		{
			if(m_pTakeScreenshotFinishedCallback != null)
			{
				m_pTakeScreenshotFinishedCallback();
			}
			
			if(m_pTakeScreenshotDataCallback != null)
			{
				m_pTakeScreenshotDataCallback( m_Screenshot );
			}
			
			m_pTakeScreenshotDataCallback = null;		//save image to album...or upload it as portrait...
			m_Screenshot = null;
		}

		if( m_Texture2D != null )
		{
			if(m_pTakeScreenshotFinishedCallback != null)
			{
				m_pTakeScreenshotFinishedCallback();
			}
			
			if(m_pTakeScreenshotTextureCallback != null)
			{
				m_pTakeScreenshotTextureCallback( m_Texture2D );
			}

			m_pTakeScreenshotDataCallback = null;		//save image to album...or upload it as portrait...
			m_Texture2D = null;
		}
	}

	public void takeScreenshot( TakeScreenshotFinishedCallback pFinishedCallback, TakeScreenshotDataCallback pDataCallback, CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		m_pTakeScreenshotFinishedCallback					= pFinishedCallback;
		m_pTakeScreenshotDataCallback						= pDataCallback;

		StartCoroutine( takeScreenshotCR(pCustomScreenShotInfo) );
	}

	public void makeScreenshotTextureCR( TakeScreenshotFinishedCallback pFinishedCallback, TakeScreenshotTextureCallback pDataCallback, CustomScreenShotInfo pCustomScreenShotInfo= null )
	{
		m_pTakeScreenshotFinishedCallback					= pFinishedCallback;
		m_pTakeScreenshotTextureCallback					= pDataCallback;
		
		StartCoroutine( makeScreenshotTextureCR(pCustomScreenShotInfo) );
	}

	Texture2D getScreenshotTexture( CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		int nScreenWidth = 900;
		const bool bForceSizeUp = true;

		if(nScreenWidth < 100)
		{
			nScreenWidth = 400;
		}

		Texture2D screenshot = null;
		
		int w = 0;
		int h = 0;
		if(	     pCustomScreenShotInfo != null 
			&&  pCustomScreenShotInfo.m_Camera!=null
		)
		{
			int nTextureWidth = 0;
			int nTextureHeight = 0;
			Camera pCamera = pCustomScreenShotInfo.m_Camera;

			float fBackupAspect = pCamera.aspect;
			float sizeBackup = pCamera.orthographicSize;
			pCamera.orthographicSize = sizeBackup * pCustomScreenShotInfo.m_fScaleOrthoSize;

			bool bWorldSpaceDefined = pCustomScreenShotInfo.m_WorldSpaceDefined;
			
			Rect rectWorld = CalcCustomScreenshotRect(pCustomScreenShotInfo);

			if( bWorldSpaceDefined )
			{
				nTextureWidth = pCamera.pixelWidth;
				nTextureHeight = pCamera.pixelHeight;

				w = (int)rectWorld.width;
				h = (int)rectWorld.height;
			}
			else
			{
				float fDesiredAspectRatio = pCustomScreenShotInfo.m_fDesiredAspectRatio;
				if( Screen.width > Screen.height )
				{
					h = Screen.height;
					w = Mathf.Min( (int)((float)(h) * fDesiredAspectRatio), Screen.width );
				}
				else
				{
					w = Screen.width;
					h = Mathf.Min( (int)((float)(w) / fDesiredAspectRatio), Screen.height );
				}

				fDesiredAspectRatio = (float)w / (float)h;
				pCamera.aspect = fDesiredAspectRatio;

				nTextureWidth = w;
				nTextureHeight = h;
			}
			
			if(w > nScreenWidth || (w < nScreenWidth && bForceSizeUp!=false))
			{
				float fScale = (float)nScreenWidth / (float)w;
				#if !UNITY_WP8 && !UNITY_METRO
					int nMaxTextureSize = zApplication.maxTextureSize;
				#else
					int nMaxTextureSize = zApplication.maxTextureSize;
				#endif

				if((float)nTextureWidth * fScale > nMaxTextureSize)
				{
					fScale = (float)nMaxTextureSize / (float)nTextureWidth;
				}

				if((float)nTextureHeight * fScale > nMaxTextureSize)
				{
					fScale = (float)nMaxTextureSize / (float)nTextureHeight;
				}

				w = Mathf.RoundToInt((float)w * fScale);

				if(Mathf.Approximately(fScale, 1.0f)==false)
				{
					h = Mathf.RoundToInt((float)h * fScale);

					nTextureWidth = Mathf.RoundToInt((float)nTextureWidth * fScale);
					nTextureHeight = Mathf.RoundToInt((float)nTextureHeight * fScale);

					if( bWorldSpaceDefined )
					{
						rectWorld.xMin *= fScale;
						rectWorld.xMax *= fScale;

						rectWorld.yMin *= fScale;
						rectWorld.yMax *= fScale;
					}
				}
			}

	        int depth = 24;
	        RenderTexture renderTexture = RenderTexture.GetTemporary(nTextureWidth,nTextureHeight,depth);
	        RenderTexture currentTexture = RenderTexture.active;
	        pCamera.targetTexture = renderTexture;
	        pCamera.Render();
	        pCamera.targetTexture = null;
			pCamera.aspect = fBackupAspect;

			RenderTexture.active = renderTexture;

			screenshot = new Texture2D(w,h,TextureFormat.RGB24,false);
			
			if( bWorldSpaceDefined )
			{
				bool bNeedsYFlip = true;
				bNeedsYFlip = false;		// WORKAROUND ON CHROME ONLY... WORKAROUND.. WORKAROUND... WORKAROUND.. WORKAROUND..
				if(bNeedsYFlip)
				{
					Rect rectWorldYFlip = new Rect();
					rectWorldYFlip.xMin = rectWorld.xMin;
					rectWorldYFlip.xMax = rectWorld.xMax;
					rectWorldYFlip.yMin = nTextureHeight-(rectWorld.yMin+rectWorld.height);
					rectWorldYFlip.yMax = rectWorldYFlip.yMin+rectWorld.height;
					screenshot.ReadPixels(rectWorldYFlip, 0, 0);
				}
				else
				{
					screenshot.ReadPixels(rectWorld, 0, 0);
				}
			}
			else
			{
				screenshot.ReadPixels(new Rect(0, 0, w, h), 0, 0);
			}
			
			screenshot.Apply();
			
	        RenderTexture.active = currentTexture;
	        RenderTexture.ReleaseTemporary(renderTexture);
	        
	        pCamera.orthographicSize = sizeBackup;
		}
		else
		{
			int x = 0;
			int y = 0;
			
			w = Screen.width;
			h = Screen.height;
			screenshot = new Texture2D(w,h,TextureFormat.RGB24,false);
			
			screenshot.ReadPixels(new Rect(x, y, w, h), 0, 0);
			screenshot.Apply();
		}

		if(screenshot!=null && w > nScreenWidth)
		{
			float fAspect = (float)h / (float)w;
			
			int nFinalScreenShotWidth = nScreenWidth;
			int nFinalScreenShotHeight = (int)(nFinalScreenShotWidth*fAspect);
			

			Color[] texPixels = new Color[nFinalScreenShotWidth*nFinalScreenShotHeight];
			int nCountPixel = 0;
			float fY = 0.0f;
			float heightRatio = 1.0f/nFinalScreenShotHeight;
			for(int y=0; y<nFinalScreenShotHeight; ++y)
			{
				float fX = 0.0f;
				float ratioW = 1.0f / nFinalScreenShotWidth;
				for(int x=0; x<nFinalScreenShotWidth; ++x)
				{
					texPixels[nCountPixel++] = screenshot.GetPixelBilinear(fX,fY);
					fX+=ratioW;
				}
				fY+=heightRatio;
			}

			screenshot.Resize(nFinalScreenShotWidth,nFinalScreenShotHeight);
			screenshot.SetPixels(texPixels);
			screenshot.Apply(true,true);

			w = nFinalScreenShotWidth;
			h = nFinalScreenShotHeight;
		}

		return screenshot;
	}

	IEnumerator makeScreenshotTextureCR( CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		Time.timeScale = 0.0f;
		Resources.UnloadUnusedAssets();
		
		yield return new WaitForEndOfFrame();

		if( pCustomScreenShotInfo != null )
		{
			for(int i=0; i<pCustomScreenShotInfo.m_DisableForScreenshot.Count;++i)
			{
				GameObject go = pCustomScreenShotInfo.m_DisableForScreenshot[i];

				if(go.activeSelf==false)
				{
					pCustomScreenShotInfo.m_DisableForScreenshot.RemoveAt(i);
					--i;
					continue;
				}

				go.SetActive(false);
			}
		}
		
		m_Texture2D = getScreenshotTexture( pCustomScreenShotInfo );
		
		if( pCustomScreenShotInfo != null )
		{
			foreach(GameObject go in pCustomScreenShotInfo.m_DisableForScreenshot)
			{
				go.SetActive(true);
			}
		}
	}

	IEnumerator takeScreenshotCR( CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		float fBackupTimeScale = Time.timeScale;
		Time.timeScale = 0.0f;
		Resources.UnloadUnusedAssets();

		yield return new WaitForEndOfFrame();

		Texture2D pNewTexture = getScreenshotTexture ( pCustomScreenShotInfo );
		
		byte[] bytes = null;
		if( pNewTexture!=null )
		{
			yield return null;

			bytes = pNewTexture.EncodeToPNG();

			Destroy(pNewTexture);	
			pNewTexture = null;
		}
		
		Time.timeScale = fBackupTimeScale;
		m_Screenshot = bytes;
	}

	Rect CalcCustomScreenshotRect( CustomScreenShotInfo pCustomScreenShotInfo )
	{
		Rect rectWorld = new Rect();

		if(		pCustomScreenShotInfo == null
			||  pCustomScreenShotInfo.m_Camera == null
			||  !pCustomScreenShotInfo.m_WorldSpaceDefined)
		{
			return rectWorld;
		}

		Camera pCamera = pCustomScreenShotInfo.m_Camera;

		Vector3 pWorldSpaceTopLeft = pCamera.WorldToScreenPoint(pCustomScreenShotInfo.m_WorldSpaceTopLeft);
		Vector3 pWorldSpaceBottomRight = pCamera.WorldToScreenPoint(pCustomScreenShotInfo.m_WorldSpaceBottomRight);

		float fWidth = Mathf.Abs(pWorldSpaceTopLeft.x-pWorldSpaceBottomRight.x);
		float fHeight = Mathf.Abs(pWorldSpaceTopLeft.y-pWorldSpaceBottomRight.y);
				
		rectWorld.xMin = pWorldSpaceTopLeft.x;
		rectWorld.xMax = pWorldSpaceTopLeft.x+fWidth;
		
		rectWorld.yMin = pWorldSpaceBottomRight.y;
		rectWorld.yMax = pWorldSpaceBottomRight.y+fHeight;

		return rectWorld;
	}

	private void takeScreenshotForSavingCallback( byte[] screenshotData )
	{
		string path = null;
		string filePath = null;
		
		if (Application.platform == RuntimePlatform.Android)
		{
			// try Android SD card
			path = "/sdcard/pictures/crazycakeswap";
			
			if( ZFileUtils.CreatePath(path)==null )
			{
				filePath = Path.Combine(path, m_SavePhotoFilename);
				if( ZFileUtils.SaveFile( filePath, screenshotData) != null)
				{
					// save failed: fall through to the persistent data path below
					path = null;
				}
			}
			else
			{
				path = null;
			}
		}

		if(path==null)
		{
			path = Application.persistentDataPath;
			if( ZFileUtils.CreatePath(path)==null )
			{
				filePath = Path.Combine(path, m_SavePhotoFilename);
				ZFileUtils.SaveFile( filePath, screenshotData);
			}
		}

		bool bFileExisting = false;
		if(filePath != null)
		{
			bFileExisting = File.Exists(filePath);
		}
		if(bFileExisting == false)
		{
			// error
			saveImageToAlbumDoneCallback( false,  string.Empty );
		}
		else
		{
			bool bCreatedInGallery = Prime31.EtceteraAndroid.saveImageToGallery(filePath, "Crazy Cake Swap");
			if( !bCreatedInGallery )
			{
				RenrobexPlugin.RunDummyMediaScannerIntent( filePath );
				bCreatedInGallery = true;
			}
			
			saveImageToAlbumDoneCallback( bCreatedInGallery, string.Empty );
		}
	}

	public void saveScreenshotToGallery( string sFilename, TakeScreenshotFinishedCallback pScreenshotFinishedCallback, PhotoSavedToAlbumCallback pSavedCallback, CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		m_SavePhotoToAlbumCallback = pSavedCallback;
		m_SavePhotoFilename = sFilename;

		zApplication.DeclareAsUsed(m_SavePhotoFilename);

		takeScreenshot(pScreenshotFinishedCallback,new TakeScreenshotDataCallback(takeScreenshotForSavingCallback),pCustomScreenShotInfo);
	}

	void saveImageToAlbumDoneCallback( bool bSuccess, string sMsg = "" )
	{
		if( m_SavePhotoToAlbumCallback != null )
		{
			m_SavePhotoToAlbumCallback( bSuccess, sMsg );
			m_SavePhotoToAlbumCallback = null;
			m_SavePhotoFilename = string.Empty;
		}
	}

	void OnSaveImageToPhotoAlbumFailed( string sError )
	{
		saveImageToAlbumDoneCallback( false, sError );
	}

	void OnSaveImageToPhotoAlbumSucceeded()
	{
		saveImageToAlbumDoneCallback( true, string.Empty );
	}
}
