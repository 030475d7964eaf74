using System;

namespace CyleRia.Classes
{
    public class ReturnMessage
    {
        public ReturnMessage() { }

        public int status { set; get; }
        public string message { set; get; }
    }
    public class ReturnMessage2
    {
        public ReturnMessage2() { }

        public int status { set; get; }
        public string message { set; get; }
        public Nullable<int> count { set; get; }
    }
}
