using UnityEngine;
using System;
using System.Text;
using System.Collections;

/// <summary>
/// Reads and writes save data in format 57.
/// </summary>
public static class SaveGameFormat57
{
    // called by SaveGame class to register functions we use it
    public static void Setup()
    {
        // we need to be able to deserialize the current format
        SaveGame.RegisterDeserializer( 57, Deserialize );
        SaveGame.RegisterSerializer( 57, Serialize );
    }

    /// <summary>
    /// The inverse of Deserialize: a 16-bit count, then per entry its type byte, key length,
    /// ASCII key, 32-bit value length and value, then the checksum, all XORed the same way.
    /// </summary>
    private static byte[] Serialize( Hashtable oHashtable )
    {
        System.IO.MemoryStream oStream = new System.IO.MemoryStream();
        System.IO.BinaryWriter oWriter = new System.IO.BinaryWriter( oStream );
        Int16 nCount = 0x0;
        oWriter.Write( nCount );
        foreach( DictionaryEntry oEntry in oHashtable )
        {
            SaveGame.ESystemValueTypes eType = ( oEntry.Value == null ) ? SaveGame.ESystemValueTypes.eSVTfail : SaveGame.ConverToSVT( oEntry.Value.GetType() );
            byte[] aKey = Encoding.ASCII.GetBytes( (string)oEntry.Key );
            if( eType == SaveGame.ESystemValueTypes.eSVTfail || aKey.Length > 0xFF ) continue;
            byte[] aValue = SaveGame.ConvertObjectToBytes( oEntry.Value, eType );
            oWriter.Write( (byte)eType );
            oWriter.Write( (byte)aKey.Length );
            oWriter.Write( aKey );
            oWriter.Write( aValue.Length );
            oWriter.Write( aValue );
            nCount++;
        }
        oWriter.Flush();
        byte[] aData = oStream.ToArray();
        BitConverter.GetBytes( nCount ).CopyTo( aData, 0x0 );

        int nChecksum = 0x0;
        for( int i = 0x0; i < aData.Length; i++ )
        {
            nChecksum += aData[i];
        }
        byte[] aFile = new byte[aData.Length + 0x4];
        aData.CopyTo( aFile, 0x0 );
        BitConverter.GetBytes( nChecksum ).CopyTo( aFile, aData.Length );

        int nRandom = 57;
        for( int i = 0x0; i < aFile.Length; i++ )
        {
            aFile[i] = (byte)( aFile[i] ^ nRandom++ );
        }
        return aFile;
    }

    /// <summary>
    /// Layout after decoding: payload bytes, then a 4-byte checksum that is the sum of the payload
    /// bytes.
    /// </summary>
    private static bool Deserialize( Hashtable oHashtable, byte[] filedata )
    {
        // xor the save game
        int nRandom = 57;
        int nDataSize = filedata.Length;
        byte[] aXORData = new byte[nDataSize];
        for( int i = 0x0; i < nDataSize; i++ )
        {
            // The key starts at 57 and goes up one per byte, keeping only its low 8 bits: byte 0
            // is XORed with 57 and byte 199 with 0.
            aXORData[i] = (byte)( filedata[i] ^ nRandom++ );
        }

        // generate checksum
        int nChecksum = 0x0;
        // The checksum covers every byte except the last four; for example, a 1,000-byte payload
        // sums to at most 255,000.
        for( int i = 0x0; i < nDataSize - 0x4; i++ )
        {
            nChecksum += aXORData[i];
        }

        // get original checksum
        int nDataChecksum = BitConverter.ToInt32( aXORData, nDataSize - 0x4 );

        // verify checksum
        if( nDataChecksum != nChecksum )
        {
            SaveGame.ReportError( "checksum", "failed" );
            return false;
        }
		
        try
        {
            // load the data!!
            int nOffset = 0x0;
            // An entry count, followed per entry by a type byte, a key length byte, the ASCII key,
            // an int32 value length and the value.
            Int16 nCount = BitConverter.ToInt16( aXORData, nOffset );
            nOffset += 0x2;
            while( nCount-- > 0x0 )
            {
                // first byte is the type
                SaveGame.ESystemValueTypes nIDVT = (SaveGame.ESystemValueTypes)(aXORData[nOffset++]);

                // if error, collect error
                // just in case we have a crazy type, then we have to quit reading.
                if( nIDVT >= SaveGame.ESystemValueTypes.eSVTfail )
                {
                    SaveGame.ReportError( "bad type", ((int)nIDVT).ToString() );
                    return false;
                }

                // next is the length + 1 byte for key length
                byte nKeyLength = aXORData[nOffset++];

                // key
                string szKey = Encoding.ASCII.GetString( aXORData, nOffset, nKeyLength );
                nOffset += nKeyLength;

                // value length
                int nValueLength = BitConverter.ToInt32( aXORData, nOffset );
                nOffset += 0x4;

                // value
                object oValue = SaveGame.ConvertBytesToObject( aXORData, nOffset, nValueLength, nIDVT );
                nOffset += nValueLength;

                // A repeated key replaces the earlier value, so the last entry wins.
                if( oHashtable.Contains( szKey ) == false )
                {
                    oHashtable.Add( szKey, oValue );
                }
                else
                {
                    oHashtable[szKey] = oValue;
                }
            }
        }
        catch( SystemException e )
        {
            SaveGame.ReportError( "format", e.Message );
            return false;
        }

        return true;
    }
}
