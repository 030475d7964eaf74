/*
 * Two plain result shapes pair an integer status with a message; the second adds a nullable count
 * that stays null unless set.
 */
using System;

namespace CyleRia.Classes
{
    public class ReturnMessage
    {
        public ReturnMessage() { }

        public int status { set; get; }
        public string message { set; get; }
    }
    public class ReturnMessageWithCount
    {
        public ReturnMessageWithCount() { }

        public int status { set; get; }
        public string message { set; get; }
        public Nullable<int> count { set; get; }
    }
}
