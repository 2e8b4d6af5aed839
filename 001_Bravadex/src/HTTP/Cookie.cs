/*
 * A cookie's access attributes: the domain and path it applies to, whether it is sent over secure
 * connections only, and whether scripts may read it.
 */
using System;

namespace Bravadex.HTTP
{
    public class Cookie
    {
        public String domain = null;
        public String path = null;
        public bool secure = false;
        public bool scriptAccessible = true;
    }
}
