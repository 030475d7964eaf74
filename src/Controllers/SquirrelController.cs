/*
 * Lets derived controllers answer an error as the ReturnMessage JSON. The exception overloads pass
 * the exception's message or a given one down to the plain overload, and only they can print the
 * exception to the console, when log is true.
 */
using Microsoft.AspNetCore.Mvc;
using CyleRia.Classes;

namespace CyleRia.Controllers
{
    // HandleException for the controllers: answers the ReturnMessage JSON with the error's code and message.
    public abstract class SquirrelController : Controller
    {
        /// <summary>
        /// NonAction keeps MVC from routing these public methods as actions.
        /// </summary>
        [NonAction]
        public ActionResult HandleException(int code, string message)
        {
            return Json(Shared.ReturnMessage(code, message));
        }

        [NonAction]
        public ActionResult HandleException(int code, Exception ex, bool log)
        {
            return HandleException(code, ex, ex.Message, log);
        }

        [NonAction]
        public ActionResult HandleException(int code, Exception ex, string message, bool log)
        {
            if (log)
            {
                Console.WriteLine(ex);
            }
            return HandleException(code, message);
        }
    }
}
