/*
 * Forwards three posted form fields to the cloud resthook sample endpoint and returns the remote
 * reply. Before sending, it derives the API key from the first stored Auth record: it decrypts
 * that record, reads it as JSON, and re-encrypts its serial. If that step gives a non-200 status,
 * the status is returned as JSON and no outbound request is made.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using RestSharp;
using CyleRia.Classes;
using CyleRia.Models;

namespace CyleRia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ResthookController : Controller
    {
        private readonly DatabaseContext _context;

        public ResthookController(DatabaseContext context)
        {
            _context = context;
        }

        [HttpPost("sample")]
        public async Task<ActionResult> createSampleData()
        {
            //get APIKey
            var result = await GetAPIKeyAsync();
            // Json wraps the error code and text in a normal success response, so callers must
            // read the status field inside the body.
            if (result.status != 200) return Json(result);
            string apikey = result.message;
            //Http Req
            try
            {
                var client = new RestClient(Shared.getCloudURL() + "/resthook/sample");
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("X-DRAVATO-API", apikey);
                request.AlwaysMultipartFormData = true;
                // A field that is absent from the form becomes an empty string, and a repeated
                // field's values are joined with commas.
                request.AddParameter("data", Request.Form["data"].ToString());
                request.AddParameter("guid", Request.Form["guid"].ToString());
                request.AddParameter("name", Request.Form["name"].ToString());
                IRestResponse response = client.Execute(request);
                // An unsuccessful call is turned into an exception so that the catch below answers
                // with an empty 400.
                if (!response.IsSuccessful) throw new Exception(response.ErrorMessage);
                Console.WriteLine(response.Content);
                return Ok(response.Content);
            }
            catch (Exception err)
            {
                Console.Write(err.StackTrace);
                return BadRequest();
            }
        }

        private async Task<ReturnMessage> GetAPIKeyAsync()
        {
            Auth auth;
            try
            {
                // Only the first row is used, so a second Auth row is ignored.
                auth = _context.Auth.FirstOrDefault();
            }
            catch (Exception)
            {
                return Shared.ReturnMessage(834, "General Exception");
            }

            // Code 835 means no usable record, while 834 above means the query itself failed.
            if (auth == null || auth.auth == null) return Shared.ReturnMessage(835, "no_serial");
            var an = Shared.Decrypt(auth.auth, "YOUR_DECRYPTION_KEY");
            AuthResponse ar = JsonConvert.DeserializeObject<AuthResponse>(an);

            // The encrypted serial, not the raw one, becomes the message that the caller sends as
            // the API header.
            var ans = await Shared.EncryptAsync(ar.serial, "YOUR_ENCRYPTION_KEY");
            return Shared.ReturnMessage(200, ans);
        }

    }
}
