/*
 * Holds one save serializer and a table of deserializers keyed by format number. Serialize
 * prefixes the serializer's bytes with the format byte and can send a timing event; Deserialize
 * reads that byte back to pick the matching deserializer. Errors queued by ReportError under a
 * lock are sent later by Process. The conversion helpers map string, int, bool, float and byte[]
 * values to and from bytes according to ESystemValueTypes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Diagnostics;

public static class SaveGame
{
    class CAnalyticsError
    {
        public string Type
        {
            get;
            set;
        }

        public string Error
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Format byte written by Serialize; it is set together with ms_oSerializer, so the last
    /// registered serializer and its format are the ones used.
    /// </summary>
    private static int ms_nFormat;

    private static Serializer ms_oSerializer = null;
    /// <summary>
    /// Maps format numbers to Deserializer callbacks; Hashtable.Add throws if the same format is
    /// registered twice.
    /// </summary>
    private static Hashtable ms_oDeserializers = new Hashtable();
    private static ArrayList ms_oAnalyticsMessages = new ArrayList();

    private static Stopwatch ms_oStopwatch = new Stopwatch();
    public static bool SplunkEventReporting { get; set; }
    public static void RegisterSerializer( int nFormat, Serializer pfnCallback ) { ms_nFormat = nFormat; ms_oSerializer = pfnCallback; }
    public static void RegisterDeserializer( int nFormat, Deserializer pfnCallback ) { ms_oDeserializers.Add( nFormat, pfnCallback ); }

    public static byte[] Serialize( Hashtable oHashtable )
    {
        if( ms_oSerializer != null )
        {
            ms_oStopwatch.Reset();
            ms_oStopwatch.Start();

            // A null result from the serializer makes Serialize return null without sending a
            // timing event.
            byte[] aRawData = ms_oSerializer(oHashtable);
            if( aRawData == null )
            {
                ms_oStopwatch.Stop();
                return null;
            }

            // [0] is the format used - allows us to change the format in the future
            byte[] aData = new byte[aRawData.Length + 1];
            // The payload starts at index 1, leaving index 0 for the format byte, so 10 raw bytes
            // become an 11-byte array.
            System.Array.Copy( aRawData, 0x0, aData, 0x1, aRawData.Length );
            aRawData = null;

            ms_oStopwatch.Stop();
            // Report time and size
            if( SplunkEventReporting == true )
            {
                Hashtable oEvent = new Hashtable();
                oEvent.Add( "command", "Serialize" );
                oEvent.Add( "size", aData.Length );
                oEvent.Add( "time", (int)ms_oStopwatch.ElapsedMilliseconds );
                ZSplunk.Event( "SaveGame", ZDeviceInfo.DeviceID, oEvent );
            }

            // write format
            aData[0] = (byte)ms_nFormat;
            // The format is cast to byte, so only values 0 to 255 round-trip through the aData[0]
            // lookup in Deserialize.
            return aData;
        }

        return null;
    }

    /// <summary>
    /// Returns null on success and an error message otherwise. The data must be longer than one
    /// byte, so a lone format byte is rejected as too short.
    /// </summary>
    public static string Deserialize( Hashtable oHashtable, byte[] aData )
    {
        if( aData != null )
        {
            if( aData.Length > 0x1 )
            {
                int nFormat = aData[0x0];
                if( ms_oDeserializers.ContainsKey( nFormat ) == true )
                {
                    // remove format byte from array
                    System.Array.Copy( aData, 0x1, aData, 0x0, aData.Length - 0x1 );
                    // The copy above shifts the caller's array left in place; Resize then gives
                    // this method a shorter copy, so for [57, a, b] the callback receives [a, b].
                    System.Array.Resize<byte>( ref aData, aData.Length - 0x1 );

                    Deserializer pfnCallback = (Deserializer)ms_oDeserializers[nFormat];
                    if( pfnCallback( oHashtable, aData ) == true ) return null;
                    return "Failed!";
                }

                return "Unknown format: " + nFormat;
            }

            return "Data too short!";
        }

        return "No data!";
    }

    // Queues an error to be reported by Process(), e.g. during deserialization
    public static void ReportError( string sType, string sError )
    {
        // Locks on the list itself, the same lock Process takes while flushing.
        lock( ms_oAnalyticsMessages )
        {
            CAnalyticsError oError = new CAnalyticsError();
            oError.Type = sType;
            oError.Error = sError;
            ms_oAnalyticsMessages.Add( oError );
        }
    }

    // Report analytics
    public static void Process()
    {
        // The unlocked count check skips the lock when nothing is queued. Each queued error is
        // then sent with class SaveGame and its type, and the list is cleared.
        if( ms_oAnalyticsMessages.Count > 0x0 )
        {
            lock( ms_oAnalyticsMessages )
            {
                // flush messages out
                foreach( object oObject in ms_oAnalyticsMessages )
                {
                    CAnalyticsError oError = (CAnalyticsError)oObject;
                    Hashtable oEvent = new Hashtable();
                    oEvent.Add( "class", "SaveGame" );
                    oEvent.Add( "type", oError.Type );
                    ZSplunk.Error( oError.Error, oEvent );
                }

                // clear messages
                ms_oAnalyticsMessages.Clear();
            }
        }
    }

    /// <summary>
    /// These values are written as the type byte in format 57 data, so their order fixes the stored
    /// meaning. eSVTfail marks unsupported types and is the upper bound that reader rejects.
    /// </summary>
    public enum ESystemValueTypes : int
    {
        eSVTstring,
        eSVTint,
        eSVTbool,
        eSVTsingle,
        eSVTbytes,
        eSVTfail
    }

    /// <summary>
    /// Parses text into the boxed type, so eSVTint with "42" gives int 42. eSVTbytes and eSVTfail
    /// fall through to null, and unparsable text throws from Convert.
    /// </summary>
    public static object GetTypeValueFromString( ESystemValueTypes eType, string value )
    {
        switch( eType )
        {
            case ESystemValueTypes.eSVTstring:
            {
                return value.ToString();
            }

            case ESystemValueTypes.eSVTint:
            {
                return Convert.ToInt32(value);
            }

            case ESystemValueTypes.eSVTbool:
            {
                return Convert.ToBoolean(value);
            }

            case ESystemValueTypes.eSVTsingle:
            {
                return Convert.ToSingle(value);
            }
        }

        // can't happen
        return null;
    }

    /// <summary>
    /// Reads a value from aData at nOffset. nSize is used only for strings and byte arrays; int and
    /// float read four bytes, and bool reads one byte, where nonzero means true.
    /// </summary>
    public static object ConvertBytesToObject( byte[] aData, int nOffset, int nSize, ESystemValueTypes eType )
    {
        switch( eType )
        {
            case ESystemValueTypes.eSVTstring:
            {
                string str = System.Text.Encoding.UTF8.GetString( aData, nOffset, nSize );
                return str;
            }

            case ESystemValueTypes.eSVTint:
            {
                int value = System.BitConverter.ToInt32( aData, nOffset );
                return value;
            }

            case ESystemValueTypes.eSVTbool:
            {
                bool bValue = ( aData[nOffset] != 0x0 );
                return bValue;
            }

            case ESystemValueTypes.eSVTsingle:
            {
                float value = System.BitConverter.ToSingle( aData, nOffset );
                return value;
            }

            case ESystemValueTypes.eSVTbytes:
            {
                byte[] value = new byte[nSize];
                System.Array.Copy( aData, nOffset, value, 0x0, nSize);
                return value;
            }
        }

        // can't happen
        return null;
    }

    /// <summary>
    /// Inverse of ConvertBytesToObject. Int and float go through BitConverter, so the byte order is
    /// the machine's. The byte-array case returns the caller's array itself, and a value whose type
    /// doesn't match eType throws on the cast.
    /// </summary>
    public static byte[] ConvertObjectToBytes(object oValue, ESystemValueTypes eType)
    {
        switch( eType )
        {
             case ESystemValueTypes.eSVTstring:
            {
                return System.Text.Encoding.UTF8.GetBytes( oValue.ToString() );
            }

            case ESystemValueTypes.eSVTint:
            {
                int nIntValue = (int)oValue;
                return BitConverter.GetBytes( nIntValue );
            }

            case ESystemValueTypes.eSVTsingle:
            {
                float nFloatValue = (float)oValue;
                return BitConverter.GetBytes( nFloatValue );
            }

            case ESystemValueTypes.eSVTbool:
            {
                byte[] aData = new byte[1];
                aData[0] = (byte)(((bool)oValue == true) ? 1 : 0);
                return aData;
            }

			case ESystemValueTypes.eSVTbytes:
			{
				return (byte[])oValue;
			}
        }

        // can't happen
        return null;
    }

    /// <summary>
    /// Matches exact runtime types only, so types such as long or double map to eSVTfail, which the
    /// format 57 writer uses to skip the entry.
    /// </summary>
    public static ESystemValueTypes ConverToSVT( Type oType )
    {
             if( oType == typeof(string) ) return ESystemValueTypes.eSVTstring;
        else if( oType == typeof(int) ) return ESystemValueTypes.eSVTint;
        else if( oType == typeof(bool) ) return ESystemValueTypes.eSVTbool;
        else if( oType == typeof(float) ) return ESystemValueTypes.eSVTsingle;
        else if( oType == typeof(byte[]) ) return ESystemValueTypes.eSVTbytes;

        return ESystemValueTypes.eSVTfail;
    }

    // called to serialize to Hashtable
    public delegate byte[] Serializer( Hashtable oHashtable );

    // called to deserialize from Hashtable
    public delegate bool Deserializer( Hashtable oHashtable, byte[] aData );
}
