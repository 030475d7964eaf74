/*
 * Serves the local HTTP endpoints that open, save, autosave and close project archives. These
 * archives are password-protected zip files holding project.store, data.store, a version file and
 * an assets folder. Opening copies an archive into a fresh temp folder, extracts it with
 * zipPassword, removes the archive copy and the version file, and returns the folder path; later
 * calls such as open/project, open/data, asset/upload and open/complete find that folder from the
 * path the client sends back. Saving reverses this: SaveMethodAsync stages the posted stores,
 * copies only the listed images, zips the result with the same password and moves it into place.
 * Autosave state lives in the Prefs table under "auto" plus a guid, goes from SAVED to CRASHED to
 * removed, and is tied to the serial decrypted from the Auth table.
 */
using DRAVEZA.Classes;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RestSharp;
using CyleRia.Classes;
using CyleRia.Models;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Xml.Linq;

namespace CyleRia.Controllers
{
    /// <summary>
    /// The [controller] token makes every route here start with api/DRAVATO. Most actions parse a
    /// form-encoded body by hand with QueryHelpers.ParseQuery instead of using model binding. They
    /// answer with Shared.ReturnMessage objects serialized as JSON, on many failure paths as well.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class DRAVATOController : SquirrelController
    {
        /// <summary>
        /// The same value extracts archives on open and encrypts them on save, so any archive this
        /// controller writes can be reopened by it; archives written with a different value will
        /// not extract with this one.
        /// </summary>
        private readonly string zipPassword = "ZIP_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// EF Core context that supplies the Prefs table for autosave records and the Auth table
        /// holding the encrypted serial.
        /// </summary>
        private readonly DatabaseContext _context;

        public DRAVATOController(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Opens an archive sent as multipart form data, extracts it into a new temp folder, and
        /// returns that folder's path together with the number of images still read from local
        /// files.
        /// </summary>
        [HttpPost("open/file")]
        public async Task<ActionResult> OpenFile()
        {
            try {
                string tempFolder = Shared.generateTempFolder();
                string tempFolderName = Path.GetFileName(tempFolder);
                // Only the first uploaded file is used; a form with no files throws here and ends
                // in the catch with code 981.
                var file = Request.Form.Files[0];
                if (file.Length <= 0)
                {
                    return HandleException(992, "Upload Failed: No file");
                }
                // The name comes from the Content-Disposition header with its quotes trimmed, and
                // Path.GetFileName keeps only the last segment so the copy lands directly in
                // tempFolder.
                var filename = Path.GetFileName(ContentDispositionHeaderValue.Parse(file.ContentDisposition).FileName.Trim('"'));
                // The check ignores case because of ToUpper: "Report.dravato" and "REPORT.DRAVATO"
                // both give ".DRAVATO".
                if (Path.GetExtension(filename).ToUpper() != ".DRAVATO")
                {
                    return HandleException(991, "Upload Failed:  Not an DRAVATO file");
                }

                var fullPath = Path.Combine(tempFolder, filename);
                // The using block closes the copy before FastZip opens it for extraction.
                using (var stream = new FileStream(fullPath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }

                FastZip fz = new FastZip();
                fz.Password = zipPassword;
                // Extracts into the same folder that holds the archive copy; the null filter means
                // no entry is skipped.
                fz.ExtractZip(fullPath, tempFolder, null);

                // The archive copy and the version marker are removed so the folder keeps only the
                // extracted project contents.
                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                }
                if (System.IO.File.Exists(Path.Combine(tempFolder, "version")))
                {
                    System.IO.File.Delete(Path.Combine(tempFolder, "version"));
                }
                string loadFilePath = Path.Combine(tempFolder, "project.store");

                // project.store must be inside the archive; if it is missing, this read throws and
                // the catch returns 981.
                string dataFile = await System.IO.File.ReadAllTextAsync(loadFilePath);
                int localImageCount = CountLocalImages(dataFile);
                // The path is rebuilt from the user profile and the temp folder's name rather than
                // taken from tempFolder itself; the count tells the client how many images still
                // come from local files.
                return Json(Shared.ReturnMessageWithCount(200, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", tempFolderName), localImageCount));
            }
            catch (Exception ex)  
            {
                return HandleException(981, ex, true);
            }
        }

        /// <summary>
        /// Same flow as OpenFile, but the archive is read from a path on disk that is sent in the
        /// "path" form field.
        /// </summary>
        [HttpPost("open/path")]
        public async Task<ActionResult> OpenFileFromPath()
        {
            try
            {
                string tempFolder = Shared.generateTempFolder();
                string tempFolderName = Path.GetFileName(tempFolder);
                string fileToCopy;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    fileToCopy = formValues["path"];
                }
                // An empty path is rejected with 992 before any copy is made.
                if (fileToCopy.Length <= 0)
                {
                    return HandleException(992, "Upload Failed: No file");
                }
                // Quotes are trimmed only from the derived file name; the full path is read
                // exactly as sent.
                var filename = Path.GetFileName(fileToCopy).Trim('"');
                if (Path.GetExtension(filename).ToUpper() != ".DRAVATO")
                {
                    return HandleException(991, "Upload Failed:  Not an DRAVATO file");
                }

                var fullPath = Path.Combine(tempFolder, filename);

                // The whole source file is read into memory and written as a copy, so extraction
                // works on the copy and the chosen archive on disk is never altered.
                var stream = new MemoryStream(System.IO.File.ReadAllBytes(fileToCopy));
                using (var fileStream = new FileStream(fullPath, FileMode.Create))
                {
                    await stream.CopyToAsync(fileStream);
                }

                FastZip fz = new FastZip();
                fz.Password = zipPassword;
                fz.ExtractZip(fullPath, tempFolder, null);

                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                }
                if (System.IO.File.Exists(Path.Combine(tempFolder, "version")))
                {
                    System.IO.File.Delete(Path.Combine(tempFolder, "version"));
                }
                string loadFilePath = Path.Combine(tempFolder, "project.store");

                string dataFile = await System.IO.File.ReadAllTextAsync(loadFilePath);
                int localImageCount = CountLocalImages(dataFile);

                return Json(Shared.ReturnMessageWithCount(200, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", tempFolderName), localImageCount));
            }
            catch (Exception ex)
            {
                // Failures here report 982 and pass false as the last argument, unlike OpenFile's
                // 981 with true.
                return HandleException(982, ex, false);
            }
        }

        /// <summary>
        /// Returns the raw text of data.store from a folder below the app folder in the user
        /// profile; the folder is chosen by the "path" form field.
        /// </summary>
        [HttpPost("open/data")]
        public async Task<ActionResult> OpenData()
        {
            try
            {
                string fileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel");
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    fileLocation = Shared.inSquirrelFolder(Path.Combine(fileLocation, formValues["path"]));
                    fileLocation = Path.Combine(fileLocation, "data.store");
                }
                string dataFile = await System.IO.File.ReadAllTextAsync(fileLocation);
                return Json(Shared.ReturnMessage(200, dataFile));
            }
            catch (Exception e)
            {
                return HandleException(983, e, true);
            }
        }

        /// <summary>
        /// Returns the text of project.store after migration, and can first upload its local images
        /// to the asset library.
        /// </summary>
        [HttpPost("open/project")]
        public async Task<ActionResult> OpenProject()
        {
            try
            {
                
                string fileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel");
                string fileName;
                string modifyLocalImages;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    fileName = formValues["path"];
                    // Only the exact string "true" turns on the upload step; any other value, or a
                    // missing field, leaves the images as local files.
                    modifyLocalImages = formValues["modifyLocalImages"];
                    fileLocation = Shared.inSquirrelFolder(Path.Combine(fileLocation, formValues["path"]));
                }
                // The assets path is taken from the folder before fileLocation is switched to
                // point at the store file.
                string assetsPath = Path.Combine(fileLocation, "assets");
                fileLocation = Path.Combine(fileLocation, "project.store");

                string dataString = await System.IO.File.ReadAllTextAsync(fileLocation);
                // Migration runs before any image rewriting, so ModifyLibraryAssets works on the
                // migrated JSON.
                dataString = ProjectMigration.MigrateProjectState(dataString);

                if (modifyLocalImages == "true")
                {
                    var APIKey = await GetAPIKeyAsync();
                    if (APIKey.status != 200) {
                        // A failed key lookup is returned as it is, so the client sees 834 or 835
                        // from GetAPIKeyAsync instead of 984.
                        return Json(APIKey); 
                    }
                    var APIKeyString = APIKey.message;
                    dataString = ModifyLibraryAssets(dataString, assetsPath, APIKeyString);
                }

                return Json(Shared.ReturnMessage(200, dataString));
            }
            catch (Exception e)
            {
                return HandleException(984, e, true);
            }
        }

        /// <summary>
        /// Imports an .xlf file. It is opened as a plain zip and only its document.xml is used to
        /// build a new project state.
        /// </summary>
        [HttpPost("open/xlf")]
        public async Task<ActionResult> OpenXcelsius()
        {
            try
            {
                string xlfPath;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(await reader.ReadToEndAsync());
                    xlfPath = formValues["path"];
                }
                string tempFolder = Shared.generateTempFolder();
                // No password is set on this FastZip, so the file is read as an unencrypted zip.
                new FastZip().ExtractZip(xlfPath, tempFolder, null);
                XElement root = XElement.Load(Path.Combine(tempFolder, "document.xml"));
                // The temp folder is deleted as soon as the XML is loaded into memory, so this
                // import leaves nothing on disk for a later close call.
                Directory.Delete(tempFolder, true);

                // The project is built in three steps from the same root element: metadata, colour
                // scheme, then the widget tree.
                ProjectState project = ProjectState.getMetaData(root);
                project.properties.colorScheme = ColorScheme.getFromXML(root);
                project.widgets = (Component)new Models.GroupWidget.Migration(_context).parseChildComponents(root, 0, 0);
                // The project is serialized to a string before wrapping, so the client receives
                // JSON text inside the message rather than a nested object.
                return Json(Shared.ReturnMessage(200, JsonConvert.SerializeObject(project)));
            }
            catch (Exception ex)
            {
                return HandleException(989, ex, true);
            }
        }

        /// <summary>
        /// Counts images whose source is "file": the project background image plus image widgets at
        /// any depth. Example: a file-sourced background and a group holding two image widgets, one
        /// "file" and one "library", gives 1 + 1 = 2.
        /// </summary>
        public static int CountLocalImages(string input)
        {
            // Deserializing without a target type yields Json.NET's dynamic JObject tree, so
            // properties that are absent read as null in the checks below.
            dynamic jsonObj = JsonConvert.DeserializeObject(input);
            int localImageCount = 0;
            if (jsonObj.properties != null && jsonObj.properties.backgroundImage.imageSourceFrom == "file")
            {
                localImageCount++;
            }
            if (jsonObj.widgets != null && jsonObj.widgets.items != null)
            {
                foreach (var item in jsonObj.widgets.items)
                {
                    // The running total is passed in and returned, so each call adds onto the
                    // count of everything visited before it.
                    localImageCount = CountLocalImagesRecursion(item, localImageCount);
                }
            }
            return localImageCount;
        }

        /// <summary>
        /// Checks one widget, then descends into its widgets.items children and carries the total
        /// through the whole subtree.
        /// </summary>
        private static int CountLocalImagesRecursion(dynamic widget, int localImageCount)
        {
            // Only widgets of exactly this type are counted, and only their own imageSourceFrom is
            // checked.
            if (widget.type == "com.galsaria.squirrel.image" && widget.properties.imageSourceFrom == "file")
            {
                localImageCount++;
            }
            if (widget.widgets != null && widget.widgets.items != null && widget.widgets.items.Count > 0)
            {
                foreach (var subWidget in widget.widgets.items)
                {
                    localImageCount = CountLocalImagesRecursion(subWidget, localImageCount);
                }
            }
            return localImageCount;
        }

        /// <summary>
        /// Walks the project JSON in the same way as CountLocalImages, but uploads each image
        /// sourced from "file" and, on success, points the JSON at the new library asset. An upload
        /// that fails leaves that image as "file", so the result can mix both sources. Returns the
        /// JSON serialized again.
        /// </summary>
        public static string ModifyLibraryAssets(string input, string tempFolder, string apiKey)
        {
            dynamic jsonObj = JsonConvert.DeserializeObject(input);
            if (jsonObj.properties.backgroundImage.imageSourceFrom == "file")
            {
                string fileName = jsonObj.properties.backgroundImage.fileName;
                // Only the name part of the stored fileName is used, so the image must sit
                // directly in tempFolder. Example: "C:\pics\bg.png" is looked up as
                // tempFolder\bg.png.
                string fullPath = Path.Combine(tempFolder, Path.GetFileName(fileName));
                string uploadURL = Shared.getDRAVEZACloudURL() + "/api/Asset/image";
                var client = new RestClient(uploadURL);
                // A PUT that sends the image as the multipart field "file", the key in a header,
                // and parentId=-1 as a plain-text body parameter.
                var request = new RestRequest(Method.PUT);
                request.AddHeader("X-DRAVATO-apiKey", apiKey);
                request.AddFile("file", fullPath);
                request.AddParameter("text/plain", "parentId=-1", ParameterType.RequestBody);
                // Execute is synchronous, so images are uploaded one after another and each upload
                // blocks until it finishes.
                IRestResponse imageUploadResponse = client.Execute(request);
                // Only status 200 counts; any other status or a transport error leaves the
                // background as a local file and raises nothing.
                if (imageUploadResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The response body must deserialize into an Asset, whose uuid becomes
                    // assetLibraryID.
                    Asset asset = JsonConvert.DeserializeObject<Asset>(imageUploadResponse.Content);
                    string assetUUID = asset.uuid;
                    jsonObj.properties.backgroundImage.imageSourceFrom = "library";
                    jsonObj.properties.backgroundImage.assetLibraryID = assetUUID;
                }
            }

            if (jsonObj.widgets != null && jsonObj.widgets.items != null)
            {
                foreach (var widget in jsonObj.widgets.items)
                {
                    ProcessWidget(widget, tempFolder, apiKey);
                }

            }

            return JsonConvert.SerializeObject(jsonObj);
        }

        /// <summary>
        /// The recursive counterpart for widgets. It changes the dynamic nodes in place, so its
        /// edits appear in the jsonObj that ModifyLibraryAssets serializes.
        /// </summary>
        private static void ProcessWidget(dynamic widget, string tempFolder, string apiKey)
        {
            if (widget.type == "com.galsaria.squirrel.image" && widget.properties.imageSourceFrom == "file")
            {
                string fileName = widget.properties.fileName;
                string fullPath = Path.Combine(tempFolder, Path.GetFileName(fileName));
                string uploadURL = Shared.getDRAVEZACloudURL() + "/api/Asset/image";
                var client = new RestClient(uploadURL);
                var request = new RestRequest(Method.PUT);
                request.AddHeader("X-DRAVATO-apiKey", apiKey);
                request.AddFile("file", fullPath);
                request.AddParameter("text/plain", "parentId=-1", ParameterType.RequestBody);
                IRestResponse imageUploadResponse = client.Execute(request);
                if (imageUploadResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Asset asset = JsonConvert.DeserializeObject<Asset>(imageUploadResponse.Content);
                    string assetUUID = asset.uuid;
                    widget.properties.imageSourceFrom = "library";
                    widget.properties.assetLibraryID = assetUUID;
                }
            }
            // Children are handled after the widget itself, so nested groups of any depth are
            // processed.
            if (widget.widgets != null && widget.widgets.items != null)
            {
                foreach (var subWidget in widget.widgets.items)
                {
                    ProcessWidget(subWidget, tempFolder, apiKey);
                }
            }
        }

        /// <summary>
        /// Ends work on a temp folder named in "path". The whole folder is removed unless it has an
        /// assets folder, which is then kept.
        /// </summary>
        [HttpPost("open/complete")]
        public async Task<ActionResult> CloseDRAVATO()
        {
            try
            {
                string tempFolder;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    tempFolder = formValues["path"];
                }

                // The path must end in ".tmp"; a value shorter than four characters makes
                // Substring throw, and the catch reports 985.
                if (tempFolder.Substring(tempFolder.Length - 4) != ".tmp")
                {
                    return Json(Shared.ReturnMessage(991, "Not a valid DRAVATO file to close"));
                }
                tempFolder = Shared.inSquirrelFolder(tempFolder);
                // Without an assets folder nothing in the temp folder is still needed, so it is
                // deleted recursively.
                if (!Directory.Exists(Path.Combine(tempFolder, "assets")))
                {
                    Directory.Delete(tempFolder, true);
                } else
                {
                    // With assets present, only the two stores are removed; File.Delete does not
                    // throw when a file is absent. The returned path has doubled backslashes
                    // collapsed: "C:\\x\\a.tmp" becomes "C:\x\a.tmp".
                    System.IO.File.Delete(Path.Combine(tempFolder, "project.store"));
                    System.IO.File.Delete(Path.Combine(tempFolder, "data.store"));
                    return Json(Shared.ReturnMessage(200, tempFolder.Replace(@"\\",@"\")));
                } 

                return Json(Shared.ReturnMessage(200, "Done"));
            }
            catch (Exception e)
            {
                return HandleException(985, e, true);
            }
        }

        /// <summary>
        /// Reads the save fields and hands them to SaveMethodAsync. ".dravato" is appended to
        /// fileName unless the name already ends with it.
        /// </summary>
        [HttpPost("save")]
        public async Task<IActionResult> SaveDRAVATO()
        {
            using (StreamReader reader = new StreamReader((Request.Body)))
            {
                string text = await reader.ReadToEndAsync();
                var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                string data = formValues["data"];
                string project = formValues["project"];
                string dravatoFile = formValues["fileName"];
                string temp = formValues["temp"];
                string version = formValues["dravatoVersion"];
                // EndsWith is case-sensitive: "Plan" becomes "Plan.dravato", "Plan.dravato" stays
                // as it is, and "Plan.DRAVATO" becomes "Plan.DRAVATO.dravato".
                if (!dravatoFile.EndsWith(".dravato") )
                {
                    dravatoFile = dravatoFile + ".dravato";
                }
                string dravatoFilePath = formValues["filePath"];
                string listOfImages = formValues["images"];
                return await SaveMethodAsync(false, data, project, dravatoFile, dravatoFilePath, temp, version, listOfImages);
            }
        }

        /// <summary>
        /// Same as save, except that it passes true as the first argument of SaveMethodAsync.
        /// </summary>
        [HttpPost("saveAs")]
        public async Task<IActionResult> SaveAsDRAVATO()
        {
            using (StreamReader reader = new StreamReader((Request.Body)))
            {
                string text = await reader.ReadToEndAsync();
                var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                string data = formValues["data"];
                string project = formValues["project"];
                string dravatoFile = formValues["fileName"];
                string temp = formValues["temp"];
                string version = formValues["dravatoVersion"];
                if (!dravatoFile.EndsWith(".dravato"))
                {
                    dravatoFile = dravatoFile + ".dravato";
                }
                string dravatoFilePath = formValues["filePath"];
                string listOfImages = formValues["images"];
                return await SaveMethodAsync(true, data, project, dravatoFile, dravatoFilePath, temp, version, listOfImages);
            }
        }

        /// <summary>
        /// Downloads a template from the cloud into a template folder under the app folder and
        /// returns the local path.
        /// </summary>
        [HttpGet("download/{dravatoFile}")]
        public async Task<IActionResult> DownloadDRAVATO([FromRoute] string dravatoFile)
        {
            // The name is escaped as a URL data segment, so a space is sent as %20 and a slash as
            // %2F.
            string downloadUrl = Shared.getCloudURL() + "/api/file/template/" + Uri.EscapeDataString(dravatoFile);
            string downloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", "template");
            try
            {
                Directory.CreateDirectory(downloadFolder);
                using (WebClient client = new WebClient())
                {
                    // Path.GetFileName drops any directory parts, so "Sales" is saved as
                    // template\Sales.dravato.
                    client.DownloadFile(downloadUrl, Path.Combine(downloadFolder, Path.GetFileName(dravatoFile) + ".dravato"));
                }
                return Json(Shared.ReturnMessage(200, Path.Combine(downloadFolder, Path.GetFileName(dravatoFile) + ".dravato")));
            }
            catch (Exception e)
            {
                // Any failure is returned as 911 with the exception message, not through
                // HandleException.
                return Json(Shared.ReturnMessage(911, e.Message));
            }
        }

        /// <summary>
        /// Records the autosave in Prefs under "auto" plus guid, then writes an archive named
        /// guid.auto into the autosave folder using the normal save routine.
        /// </summary>
        [HttpPut("autosave")]
        public async Task<IActionResult> AutoSave()
        {
            using (StreamReader reader = new StreamReader((Request.Body)))
            {
                string text = await reader.ReadToEndAsync();
                var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                string data = formValues["data"];
                string project = formValues["project"];
                string guid = formValues["guid"];
                string name = formValues["name"];
                string version = formValues["dravatoVersion"];
                string tempPath = formValues["temp"];
                // Path.GetFileName keeps the autosave a single file name inside the autosave
                // folder.
                string dravatoFile = Path.GetFileName(guid + ".auto");
                string listOfImages = formValues["images"];

                //Save the prefs about the tmp file.
                string serial = await getSerial();
                Prefs autoSaveDBEntry = new Prefs();
                autoSaveDBEntry.key = "auto" + guid;
                // The value has the form "SAVED;name;yyyy-MM-dd HH:mm:ss;serial". The serial comes
                // last because the crash queries match it with EndsWith.
                autoSaveDBEntry.value = "SAVED;" + name + ";" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ";" + serial;

                try
                {
                    Prefs prefs = await _context.Prefs.FindAsync(autoSaveDBEntry.key);
                    // "CRASH" matches values that begin with "CRASHED". A crashed entry is left
                    // untouched and no archive is written, so both the crash record and its .auto
                    // file stay for open/autosave.
                    if (prefs != null && prefs.value.StartsWith("CRASH"))
                    {
                        return Json(Shared.ReturnMessage(200, "Done"));
                    }

                    // A new key inserts a row; an existing one is overwritten with the new
                    // timestamp and serial.
                    if (prefs == null)
                    {
                        _context.Prefs.Add(autoSaveDBEntry);
                    }
                    else
                    {
                        prefs.value = autoSaveDBEntry.value;
                        _context.Entry(prefs).State = EntityState.Modified;
                    }
                    await _context.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    // A database failure stops here with 931, before any archive is written.
                    return HandleException(931, e, false);
                }

                string dravatoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", "autosave");
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(dravatoFilePath);

                return await SaveMethodAsync(true, data, project, dravatoFile, dravatoFilePath, tempPath, version, listOfImages);
            }
        }

        /// <summary>
        /// Moves an autosave record along. DONE deletes the record and its .auto file, CRASH turns
        /// SAVED into CRASHED, and any other status returns 932.
        /// </summary>
        [HttpPut("autosave/{guid}/{status}")]
        public async Task<IActionResult> UpdateAutoSaveStatus([FromRoute] string guid, string status)
        {
            if (status == "DONE")
            {
                // A missing record gives 934 for DONE and 935 for CRASH, so the client can tell
                // which step failed.
                Prefs autoSaveDBEntry = await _context.Prefs.FindAsync("auto" + guid);
                if (autoSaveDBEntry == null)
                {
                    return Json(Shared.ReturnMessage(934, "Incorrect GUID"));
                }
                _context.Prefs.Remove(autoSaveDBEntry);
                await _context.SaveChangesAsync();

                // The file is deleted only if it exists, so a record whose archive was never
                // written still clears without error.
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", "autosave", Path.GetFileName(guid + ".auto"));
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }

            } else if (status == "CRASH")
            {
                Prefs autoSaveDBEntry = await _context.Prefs.FindAsync("auto" + guid);
                if (autoSaveDBEntry == null)
                {
                    return Json(Shared.ReturnMessage(935, "Incorrect GUID"));
                }

                // Only a SAVED entry may become CRASHED; an entry that is already crashed returns
                // 940.
                if (autoSaveDBEntry.value.StartsWith("SAVED"))
                {
                    // Removes the five letters of "SAVED" and keeps the rest: "SAVED;Budget;t;s"
                    // becomes ";Budget;t;s" and then "CRASHED;Budget;t;s", so the name, time and
                    // serial fields survive.
                    string subStr = autoSaveDBEntry.value.Substring(5, autoSaveDBEntry.value.Length - 5);
                    autoSaveDBEntry.value = "CRASHED" + subStr;
                    _context.Entry(autoSaveDBEntry).State = EntityState.Modified;
                    await _context.SaveChangesAsync();
                } else
                {
                    return Json(Shared.ReturnMessage(940, "Incorrect GUID Status"));
                }
            } else
            {
                return Json(Shared.ReturnMessage(932, "Incorrect Status"));
            }

            return Json(Shared.ReturnMessage(200, "Done"));
        }

        /// <summary>
        /// NonAction keeps this public method from being routed as an endpoint. It decrypts the
        /// first Auth row into an AuthResponse and returns its serial, or an empty string when
        /// there is no row, no auth text or no serial.
        /// </summary>
        [NonAction]
        public async Task<string> getSerial()
        {
            AuthResponse authData = new AuthResponse();
            Auth auth;
            try
            {
                auth = await _context.Auth.FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
               // The result of HandleException is discarded; the caller receives an exception with
               // the message "898" instead.
               HandleException(898,  ex, false);
               throw new Exception("898");
            }
            if (auth != null && auth.auth != null)
            {
                string text2 = Shared.Decrypt(auth.auth, "SERIAL_DECRYPT_KEY_PLACEHOLDER");
                authData = JsonConvert.DeserializeObject<AuthResponse>(text2);
            }
            return authData.serial ?? "";
        }

        /// <summary>
        /// Lists crashed autosaves for the current serial, with the "auto" prefix removed so the
        /// client gets the bare guid.
        /// </summary>
        [HttpGet("autosave/crashed")]
        public async Task<IActionResult> GetListOfCrashedFiles()
        {
            string serial = await getSerial();

            // Matching on both the prefix and EndsWith(serial) limits the list to entries recorded
            // under this serial.
            var listOfCrashes = await _context.Prefs.Where(item => item.value.StartsWith("CRASHED") && item.value.EndsWith(serial)).ToListAsync();
            List<Prefs> autosaveCrashes = new List<Prefs>();
            foreach(var item in listOfCrashes) { 
                if (item.key.StartsWith("auto"))
                {
                    // Example: "auto1234" is returned as "1234". The entities are tracked, but
                    // this action never saves changes, so the stored keys keep their prefix.
                    item.key = item.key.Remove(0, 4);
                }
                autosaveCrashes.Add(item);
            }
            return Json(autosaveCrashes);
        }

        /// <summary>
        /// Removes every crashed entry for the current serial together with its .auto file, and
        /// saves all removals at once at the end.
        /// </summary>
        [HttpDelete("autosave/clear")]
        public async Task<IActionResult> ClearAllCrashes()
        {
            string serial = await getSerial();
            var listOfCrashes = await _context.Prefs.Where(item => item.value.StartsWith("CRASHED") && item.value.EndsWith(serial)).ToListAsync();
            foreach (var item in listOfCrashes)
            {
                // Always cuts the first four characters, which is the "auto" prefix that AutoSave
                // writes; a key shorter than four characters would throw.
                string guid = item.key.Remove(0, 4);
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", "autosave", Path.GetFileName(guid + ".auto"));
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
                _context.Prefs.Remove(item);
            }
            await _context.SaveChangesAsync();
            return Json(Shared.ReturnMessage(200, "Done"));
        }

        /// <summary>
        /// Opens an autosave by guid: the file is copied from the autosave folder into a new temp
        /// folder and extracted with the same password. Unlike open/path, it neither reads
        /// project.store nor counts images.
        /// </summary>
        [HttpPost("open/autosave")]
        public async Task<ActionResult> OpenAutoSave()
        {
            try
            {
                string tempFolder = Shared.generateTempFolder();
                string tempFolderName = Path.GetFileName(tempFolder);
                string autosaveFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", "autosave");
                string fileToCopy;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    // Path.GetFileName keeps the looked-up file inside the autosave folder.
                    fileToCopy = Path.Combine(autosaveFolderPath, Path.GetFileName(formValues["guid"] + ".auto"));
                }
                if (fileToCopy.Length <= 0)
                {
                    return HandleException(992, "Upload Failed: No file");
                }
                var filename = Path.GetFileName(fileToCopy).Trim('"');
                if (Path.GetExtension(filename).ToUpper() != ".AUTO")
                {
                    return HandleException(991, "Upload Failed:  Not an DRAVATO file");
                }

                var fullPath = Path.Combine(tempFolder, filename);

                // A guid with no file makes this read throw, and the catch reports 982.
                var stream = new MemoryStream(System.IO.File.ReadAllBytes(fileToCopy));
                using (var fileStream = new FileStream(fullPath, FileMode.Create))
                {
                    await stream.CopyToAsync(fileStream);
                }

                FastZip fz = new FastZip();
                fz.Password = zipPassword;
                fz.ExtractZip(fullPath, tempFolder, null);

                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                }
                if (System.IO.File.Exists(Path.Combine(tempFolder, "version")))
                {
                    System.IO.File.Delete(Path.Combine(tempFolder, "version"));
                }
                return Json(Shared.ReturnMessage(200, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", tempFolderName)));
            }
            catch (Exception ex)
            {
                return HandleException(982, ex, true);
            }
        }

        /// <summary>
        /// Copies a local image into the assets folder of a temp folder and names it after
        /// componentUUID. A new temp folder is created when "temp" is empty. Returns the folder
        /// path.
        /// </summary>
        [HttpPost("asset/upload")]
        public async Task<ActionResult> UploadAssetFromPath()
        {
            try
            {
                string componentUUID;
                string fileToCopy;
                string tempFolderName;
                string tempFolder;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    componentUUID = formValues["componentUUID"];
                    fileToCopy = formValues["path"];
                    tempFolderName = formValues["temp"];
                }

                // An empty "temp" starts a new folder and creates its assets subfolder; otherwise
                // the client's folder name is resolved through Shared.inSquirrelFolder.
                if (tempFolderName == "")
                {
                    string newTempFolder = Shared.generateTempFolder();
                    tempFolderName = Path.GetFileName(newTempFolder);
                    tempFolder = newTempFolder;
                    Directory.CreateDirectory(Path.Combine(tempFolder, "assets"));
                } else
                {
                    tempFolder = Shared.inSquirrelFolder(tempFolderName);
                }
                
                if (fileToCopy.Length <= 0)
                {
                    return HandleException(990, "Upload Failed: No file");
                }
                if (System.IO.File.Exists(fileToCopy))
                {
                    string fileExtension = Path.GetExtension(fileToCopy);
                    try
                    {
                        // Example: componentUUID "abc" with the path "C:\pics\logo.png" becomes
                        // assets\abc.png; the true argument overwrites any earlier copy.
                        string destFile = Path.Combine(tempFolder, "assets", Path.GetFileName(componentUUID + fileExtension));
                        System.IO.File.Copy(fileToCopy, destFile, true);
                        // A leading slash is removed from the returned path: "/home/u/x.tmp"
                        // becomes "home/u/x.tmp".
                        if (tempFolder.StartsWith("/"))
                        {
                            tempFolder = tempFolder.Substring(1);
                        }
                        return Json(Shared.ReturnMessage(200, tempFolder));
                    } catch (Exception ex)
                    {
                        return HandleException(992, ex, "Upload Failed", false);
                    }
                }
                // Reached when the source path does not exist as a file.
                return HandleException(991, "Upload Failed: Invalid File");
            }
            catch (Exception ex)
            {
                return HandleException(986, ex, "Upload Failed: No file", true);
            }
        }

        /// <summary>
        /// Deletes the temp folder named in "temp" with everything in it, after the same ".tmp"
        /// suffix check as open/complete; a value that is too short throws in Substring and is
        /// reported as 987.
        /// </summary>
        [HttpPost("asset/complete")]
        public async Task<ActionResult> CloseAsset()
        {
            try
            {
                string tempFolder;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    tempFolder = formValues["temp"];
                }

                if (tempFolder.Substring(tempFolder.Length - 4) != ".tmp")
                {
                    return Json(Shared.ReturnMessage(991, "Not a valid Asset folder to close"));
                }
                Directory.Delete(Shared.inSquirrelFolder(tempFolder), true);
                return Json(Shared.ReturnMessage(200, "Done"));
            }
            catch (Exception e)
            {
                return HandleException(987, e, e.Message, true);
            }
        }

        /// <summary>
        /// Uploads one file from a temp folder's assets directory to the cloud asset service and
        /// returns the raw response body on 200.
        /// </summary>
        [HttpPost("asset/path")]
        public async Task<ActionResult> UploadAssetToDRAVEZA()
        {
            try
            {
                string filename;
                string assetLocation;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    filename = formValues["filename"];
                    assetLocation = formValues["assetLocation"];
                }
                // Path.GetFileName limits filename to a single entry in that assets folder.
                string pathToFile = Path.Combine(Shared.inSquirrelFolder(assetLocation), "assets", Path.GetFileName(filename));

                // The key is fetched before the file is checked, so missing auth reports 834 or
                // 835 even when the file is also absent.
                var APIKey = await GetAPIKeyAsync();
                if (APIKey.status != 200)
                {
                    return Json(APIKey);
                }
                var APIKeyString = APIKey.message;

                if (pathToFile.Length <= 0)
                {
                    return HandleException(990, "Upload Failed: No file");
                }
                if (System.IO.File.Exists(pathToFile))
                {
                    try
                    {
                        string uploadURL =  Shared.getDRAVEZACloudURL() + "/api/Asset/image";
                        var client = new RestClient(uploadURL);
                        var request = new RestRequest(Method.PUT);
                        // A multipart PUT with the file in the field "file", parentId=-1 as a
                        // plain-text body, and the key in the X-DRAVATO-API header.
                        request.AddHeader("X-DRAVATO-API", APIKeyString);
                        request.AddFile("file", pathToFile);
                        request.AddParameter("text/plain", "parentId=-1", ParameterType.RequestBody);
                        IRestResponse response = client.Execute(request);
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            return Json(Shared.ReturnMessage(200, response.Content));
                        }
                        // Any status other than 200 becomes an exception carrying RestSharp's
                        // error message, which the inner catch reports as 992.
                        throw new Exception(response.ErrorMessage);
                    }
                    catch (Exception ex)
                    {
                        return HandleException(992, ex, "Upload Failed", false);
                    }
                }
                return HandleException(991, "Upload Failed: Invalid File");
            }
            catch (Exception ex)
            {
                return HandleException(986, ex, "Upload Failed: No file", true);
            }
        }

        /// <summary>
        /// Writes an archive. The stores and version go into one temp folder, the listed images are
        /// copied from the working folder, the zip is built in a second temp folder, and the zip is
        /// then moved over the target path.
        /// </summary>
        private async Task<IActionResult> SaveMethodAsync(Boolean saveAs, string data, string project, string dravatoFile, string dravatoFilePath, string tempPath, string version = "0.0.0", string listOfImages = "")
        {
            try
            {
                // The image list arrives as array text; brackets, backslashes and quotes are
                // stripped and the rest is split on commas. Example: ["a.png","b.jpg"] gives a.png
                // and b.jpg. Spaces are kept, so ["a.png", "b.jpg"] gives " b.jpg", which matches
                // no file.
                List<string> arrayOfImages = listOfImages.Replace("[", "").Replace("]", "").Replace("\\", "").Replace("\"", "").Split(",").ToList();

                string tempFolder = Shared.generateTempFolder();
                // A separate folder receives the zip, so the archive is not created inside the
                // folder that CreateZip is walking.
                string dravatoTempFolder = Shared.generateTempFolder();

                string dataPath = Path.Combine(tempFolder, "data.store");
                await System.IO.File.WriteAllTextAsync(dataPath, data);

                string projectPath = Path.Combine(tempFolder, "project.store");
                await System.IO.File.WriteAllTextAsync(projectPath, project);

                string versionPath = Path.Combine(tempFolder, "version");
                // The version is written as plain text; the open endpoints delete this file again
                // after extraction.
                System.IO.File.WriteAllText(versionPath, version);

                // Asset copying is skipped only when tempPath is an empty string; the archive then
                // holds just the stores and the version.
                if (tempPath != "")
                {
                    Directory.CreateDirectory(Path.Combine(tempFolder, "assets"));
                    // Copies from the root of the working folder into the staging root and
                    // recurses into subfolders such as assets. Only names in arrayOfImages are
                    // copied, so images left off the list are dropped from the saved archive.
                    DirectoryCopy(Shared.inSquirrelFolder(tempPath), tempFolder, true, arrayOfImages);
                }

                string zipFile = Path.Combine(dravatoTempFolder, dravatoFile);
                FastZip fz = new FastZip();
                fz.Password = zipPassword;
                // Recursion is on, so everything staged goes into the password-protected archive.
                fz.CreateZip(zipFile, tempFolder, true, null);

                Directory.Delete(tempFolder, true);

                string docPath = Path.Combine(dravatoFilePath, dravatoFile);

                // File.Move without an overwrite flag throws when the destination exists, so any
                // existing document is deleted first.
                if (System.IO.File.Exists(docPath))
                {
                    System.IO.File.Delete(docPath);
                }

                System.IO.File.Move(zipFile, docPath);
                // This non-recursive delete succeeds because the move has left the folder empty.
                Directory.Delete(dravatoTempFolder);

                return Json(Shared.ReturnMessage(200, "Done"));
            }
            catch (Exception ex)
            {
                // Any failure returns 988 with the exception message.
                return HandleException(988, ex, ex.Message, true);
            }
        }

        /// <summary>
        /// Copies a directory tree but keeps only the files whose names are listed, overwriting
        /// existing ones, and recurses when copySubDirs is true. A missing source throws
        /// DirectoryNotFoundException.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, List<string> arrayOfImages)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            
            // Each visited destination folder is created even when none of its files are listed,
            // so empty subfolders can appear in the staging copy.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // List.Contains uses ordinal, case-sensitive equality. The filter applies at every
                // depth, so a listed name is copied from every folder that contains it.
                if (arrayOfImages.Contains(file.Name)) {
                    string temppath = Path.Combine(destDirName, file.Name);
                    file.CopyTo(temppath, true);
                }
            }

            
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs, arrayOfImages);
                }
            }
        }

        /// <summary>
        /// Builds the cloud API key: the first Auth row is decrypted into an AuthResponse, and its
        /// serial is encrypted with Shared.EncryptAsync. Returns 834 if the query throws, 835 when
        /// there is no row or no auth text, and 200 with the key as the message otherwise.
        /// </summary>
        private async Task<ReturnMessage> GetAPIKeyAsync()
        {
            Auth auth;
            try
            {
                auth = _context.Auth.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return Shared.ReturnMessage(834, "General Exception");
            }
            if (auth == null || auth.auth == null)
            {
                return Shared.ReturnMessage(835, "no_serial");
            }

            var text = Shared.Decrypt(auth.auth, "SERIAL_DECRYPT_KEY_PLACEHOLDER");
            var authObject = JsonConvert.DeserializeObject<AuthResponse>(text);

            string API = await Shared.EncryptAsync(authObject.serial, "API_KEY_SECRET_PLACEHOLDER");

            return Shared.ReturnMessage(200, API);
        }

        /// <summary>
        /// Uploads the file-sourced images of a posted project JSON from a temp folder's assets and
        /// returns the rewritten JSON.
        /// </summary>
        [HttpPost("convertimages")]
        public async Task<ActionResult> ConvertImages()
        {
            try
            {
                ReturnMessage API = await GetAPIKeyAsync();
                if (API.status != 200)
                {
                    return Json(API);
                }
                string weirdAlSedAnAPIJoke = API.message;
                
                string assetLocation;
                string projectStore;
                using (StreamReader reader = new StreamReader((Request.Body)))
                {
                    string text = await reader.ReadToEndAsync();
                    var formValues = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(text);
                    assetLocation = formValues["assetLocation"];
                    // assetLocation must be an absolute path or URI, because NormalizePath parses
                    // it with Uri.
                    assetLocation = NormalizePath(assetLocation);
                    projectStore = formValues["projectStore"];
                }
                // ModifyLibraryAssets looks up images by name in this assets folder only.
                assetLocation = Path.Combine(Shared.inSquirrelFolder(assetLocation), "assets");
                projectStore = ModifyLibraryAssets(projectStore, assetLocation, weirdAlSedAnAPIJoke);
                return Json(Shared.ReturnMessage(200, projectStore));
            }
            catch (Exception e)
            {
                return HandleException(984, e, true);
            }
        }

        static string NormalizePath(string path)
        {
            return Path.GetFullPath(new Uri(path).LocalPath)
             .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
             .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }
    }
}
