/*
 * Razor page model that runs offline activation against a local application store endpoint. On GET
 * it reads the store's reply and sorts it: "new" turns ManualExtension off, a reply starting with
 * "error" goes to Error, and anything else becomes the RequestCode with ManualExtension on. On
 * POST with no response code, it builds a serial from the machine name and the current time, packs
 * it with a folder path and the posted serial into an AuthResponse, and encrypts the JSON as the
 * request code. With a response code, it posts that code to the same endpoint and shows the reply.
 * checkLicense reverses that encryption, and AddOrUpdateAuth keeps the Auth table to at most one
 * row.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using CyleRia.Models;
using RestSharp;
using System.Net.Http;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.IO.Compression;
using CyleRia.Classes;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace CyleRia.Pages
{
    public class OfflineActivationModel : PageModel
    {
        private readonly DatabaseContext _context;

        [BindProperty]
        public string RequestCode { get; set; } = "";

        public string ResponseCode { get; set; } = "";

        /// <summary>
        /// "None" is only the starting value; OnGet or the POST reply branch overwrite it with raw
        /// text from the store.
        /// </summary>
        public string Error { get; set; } = "None";
        public string Serial { get; set; } = "";

        public OfflineActivationModel(DatabaseContext context)
        {
            _context = context;
        }

        public void OnGet()
        {
            var client = new RestClient("http://localhost:5009/api/ApplicationStore/offline");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);

            // The content arrives as a quoted JSON string, so the quotes are removed before
            // comparing; "\"new\"" becomes new.
            var serial = response.Content.Replace("\"", "");
            switch(serial)
            {
                case "new":
                    ManualExtension = false;
                    break;
                default:
                    // A reply such as "error..." is shown as-is and leaves ManualExtension at
                    // false.
                    if(serial.StartsWith("error"))
                    {
                        Error = serial;
                    } 
                    else 
                    {
                        ManualExtension = true;
                        RequestCode = serial;
                    }
                    break;
            }

        }

        /// <summary>
        /// Set only by OnGet: false for "new" and for error replies, true when a pending request
        /// code came back.
        /// </summary>
        public bool ManualExtension { get; set; }
        
        /// <summary>
        /// The parameters shadow the Serial and ResponseCode properties, so the posted form values
        /// decide which branch runs.
        /// </summary>
        public async void OnPost(string Serial, string ResponseCode)
        {
            if(ResponseCode == null)
            {
                // The format gives day, full month name, year, then 24-hour hours, minutes and
                // seconds, dash separated, with OL appended directly after the seconds.
                var serialNumber = System.Environment.MachineName + "-" + DateTime.Now.ToString("dd-MMMM-yyyy-HH-mm-ss") + "OL";

                // Encrypt Serial Number
                AuthResponse AuthResponse = new AuthResponse();
                AuthResponse.url = serialNumber;
                AuthResponse.path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel");
                AuthResponse.serial = Serial;
                AuthResponse.hasLM = "true";
                // The key string here is the same one checkLicense decrypts with, so the two must
                // change together.
                RequestCode = await Shared.EncryptAsync(JsonConvert.SerializeObject(AuthResponse), "new_serial_number");
            }
            else
            {

                var client = new RestClient("http://localhost:5009/api/ApplicationStore/offline");
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                var body = JsonConvert.SerializeObject(new OfflineRequest { ResponseCode = ResponseCode });
                request.AddParameter("application/json", body,  ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // The store's reply, quotes stripped, is shown through Error whether it reports
                // success or failure.
                Error = response.Content.Replace("\"", "");
            }
        }

        /// <summary>
        /// Inverse of the encryption in OnPost: it decrypts with the same key and deserializes the
        /// JSON back into an AuthResponse.
        /// </summary>
        static AuthResponse checkLicense(string serial)
        {
            var output = Shared.Decrypt(serial, "new_serial_number");

            AuthResponse decoded = JsonConvert.DeserializeObject<AuthResponse>(output);

            return decoded;
        }

        /// <summary>
        /// With zero rows, auth is added as a new row; with one row, its id is reused so the old
        /// row is deleted and replaced.
        /// </summary>
        private async Task AddOrUpdateAuth(Models.Auth auth)
        {
            // get all authorisation models
            var auths = await _context.Auth.ToListAsync();
            // if for some reason there are duplicates. This should never happen.
            if(auths.Count > 1)
            {
                // More than one stored row stops the method before anything is changed.
                throw new InvalidOperationException("Error 9005 - Please report this error to Squirrel Support.");
            }

            // if there is a previous auth model stored, get the ID so we can remove and replace it.
            if(auths.Count == 1)
            {
                auth.id = auths[0].id;
            }

            // This finds a row only when auth.id was copied from the existing row above or already
            // matched one.
            var _auth = await _context.Auth.FindAsync(auth.id);
            if(_auth != null)
            {
                // remove the old auth model to replace it.
                _context.Remove(_context.Auth.Single(a => a.id == auth.id));
                // The delete is saved before the add, so the same key is not tracked twice in the
                // context.
                await _context.SaveChangesAsync();
            }

            // The new row is only tracked here and is written when the context is next saved.
            _context.Auth.Add(auth);
        }
    }
}
