/*
 * Declares an empty class that is marked obsolete and has no members.
 */
using System;

namespace DM2WebLib.Security
{
    [Obsolete("Remove after reading yml config")]
    public class Authenticator
    {
        
    }
}
