/*
 * Converts between SecureString and string: ToUnsecure copies through unmanaged memory that is
 * zeroed and freed in finally, and ToSecure disposes the partly built SecureString if appending
 * fails, then rethrows.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Lanlavik.PV.Core.Spotifarm
{
    public static class SecureStringHelper
    {
        public static string ToUnsecure( SecureString s )
        {
            IntPtr p = IntPtr.Zero;
            try
            {
                p = Marshal.SecureStringToGlobalAllocUnicode( s );
                return Marshal.PtrToStringUni( p );
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode( p );
            }
        }

        public static SecureString ToSecure( string s )
        {
            var secure = new SecureString();
            try
            {
                // A null s throws inside the try, so that path also disposes before rethrowing.
                foreach ( var c in s )
                {
                    secure.AppendChar( c );
                }
            }
            catch
            {
                secure.Dispose();
                throw;
            }
            return secure;
        }
    }
}
