/*
 * Describes the cookie access it holds: domain, path, whether it is secure, and whether scripts
 * may access it.
 */
using System;
 
namespace Bravadex.HTTP
{
    public class CookieAccessInfo 
    {
        public String domain = null;
        public String path = null;
        public bool secure = false;
        public bool scriptAccessible = true;

        /// <summary>
        /// Leaves secure false and scriptAccessible true, the field defaults.
        /// </summary>
        public CookieAccessInfo(String domain, String path) 
        {
            this.domain = domain;
            this.path = path;
        }

        public CookieAccessInfo(Cookie cookie) 
        {
            this.domain = cookie.domain;
            this.path = cookie.path;
            this.secure = cookie.secure;
            this.scriptAccessible = cookie.scriptAccessible;
        }
    }
}
