/*
 * Holds a server, user name and password as public, settable strings.
 */
using CyleRia.Models.Migration;

namespace CyleRia.Models.ConnectionManagerWidget
{
    public class ConnectionManager
    {
        public string server;
        public string user;
        public string pass;
    }
}
