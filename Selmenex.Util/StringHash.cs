using System;
using System.Security.Cryptography;
using System.Text;


namespace Selmenex.Util
{
    public static class StringHash
    {
        /// <summary>
        /// A simple wrapper to handle the common case where you want to use a String's MD5 hash
        /// without dealing with all the hash/encoding details. Everything is UTF-8.
        /// Suitible for a browser cookie or URL param for example.
        /// </summary>
        /// <returns>The hash value encoded as a hex string.</returns>
        public static string ToHex( string value )
        {
            byte[] data = ToBytes(value);
            // MD5 yields 16 bytes, so the result is always 32 lowercase hex characters; the
            // capacity of 34 covers that.
            StringBuilder sb = new StringBuilder( data.Length * 2 + 2 );

            foreach( byte b in data )
                sb.AppendFormat( "{0:x2}", b );

            return sb.ToString();
        }

        /// <summary>
        /// Obtains the MD5 hash of the given string in UTF-8 encoding.
        /// </summary>
        /// <returns>The UTF-8 encoded hash value.</returns>
        public static byte[] ToBytes( string value )
        {
            // The same string always gives the same bytes, since both the encoding and the hash
            // are fixed.
            using( MD5 md5 = MD5.Create() )
                return md5.ComputeHash( Encoding.UTF8.GetBytes(value) );
        }
    }
}
