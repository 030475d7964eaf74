/*
 * Exposes one POST endpoint that brings the database schema and default settings up to date on
 * demand. It runs two raw SQL batches in order through the injected DatabaseContext: the first
 * creates the Auth table if it is absent, and the second seeds default Prefs rows for keys that
 * are missing. Both batches can be rerun without changing data that is already present.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;

namespace CyleRia.Controllers
{
    /// <summary>
    /// The route resolves to api/DbMigration, and the handler below is bound to its root with an
    /// empty template.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class DbMigrationController : Controller
    {
        /// <summary>
        /// This is the only dependency, supplied by dependency injection. Both SQL batches run
        /// through its Database facade.
        /// </summary>
        private readonly DatabaseContext _context;

        public DbMigrationController(DatabaseContext context)
        {
            _context = context;
        }
        [HttpPost("")]
        public async Task<IActionResult> dbMigration()
        {
            // The action takes no parameters, so there is no bound input for this check to reject.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                // IF NOT EXISTS turns a repeat call into a no-op. The single-quoted table name is
                // accepted by SQLite as an identifier.
                var sql = @"
                    CREATE TABLE IF NOT EXISTS 'Auth'(
                        id             INTEGER NOT NULL
                                                CONSTRAINT PK_Auth PRIMARY KEY AUTOINCREMENT,
                        auth         TEXT
                    );
                ";
                await _context.Database.ExecuteSqlRawAsync(sql);
            }
            catch (Exception e)
            {
                
            }
            // This is a separate try block, so an exception in the table batch does not prevent
            // the Prefs seeding from running.
            try
            {
                // Each INSERT ... SELECT ... WHERE NOT EXISTS adds its key only when no row
                // already has it. This keeps existing user values and avoids duplicates on reruns.
                // The Prefs table itself must already exist.
                var sql = @"
                    INSERT INTO Prefs ( key, value) 
                    SELECT 'objectPanel', '%7B%22key%22%3A%22objectPanel%22%2C%22isDocked%22%3Atrue%2C%22isVisible%22%3Atrue%2C%22dockedWidth%22%3A250%2C%22undockedWidth%22%3A250%2C%22undockedHeight%22%3A600%2C%22undockedX%22%3A10%2C%22undockedY%22%3A10%2C%22minWidth%22%3A250%7D'
                    WHERE NOT EXISTS ( SELECT 1 FROM Prefs WHERE key = 'objectPanel');

                    INSERT INTO Prefs ( key, value) 
                    SELECT 'propertiesPanel', '%7B%22key%22%3A%22propertiesPanel%22%2C%22isDocked%22%3Atrue%2C%22isVisible%22%3Atrue%2C%22dockedWidth%22%3A250%2C%22undockedWidth%22%3A250%2C%22undockedHeight%22%3A600%2C%22undockedX%22%3A10%2C%22undockedY%22%3A10%7D'
                    WHERE NOT EXISTS ( SELECT 1 FROM Prefs WHERE key = 'propertiesPanel');

                    INSERT INTO Prefs ( key, value) 
                    SELECT 'spreadsheetPanel', '%7B%22key%22%3A%22spreadsheetPanel%22%2C%22isDocked%22%3Atrue%2C%22isVisible%22%3Atrue%2C%22dockedHeight%22%3A350%2C%22undockedWidth%22%3A800%2C%22undockedHeight%22%3A600%2C%22undockedX%22%3A10%2C%22undockedY%22%3A10%7D'
                    WHERE NOT EXISTS ( SELECT 1 FROM Prefs WHERE key = 'spreadsheetPanel');

                    INSERT INTO Prefs ( key, value) 
                    SELECT 'canvasPanel', '%7B%22key%22%3A%22canvasPanel%22%2C%22dockedHeight%22%3A338%7D'
                    WHERE NOT EXISTS ( SELECT 1 FROM Prefs WHERE key = 'canvasPanel');

                    INSERT INTO Prefs ( key, value) 
                    SELECT 'layoutGridSettings', '%7B%22showLayoutGrid%22%3Afalse%2C%22blockSize%22%3A20%2C%22showMajorLines%22%3Atrue%2C%22majorBlockSize%22%3A10%2C%22gridLineColor%22%3A%22%233BFCFF%22%2C%22key%22%3A%22layoutGridSettings%22%7D'
                    WHERE NOT EXISTS ( SELECT 1 FROM Prefs WHERE key = 'layoutGridSettings');

                    INSERT INTO Prefs ( key, value) 
                    SELECT 'redlineSettings', '%7B%22showRedlining%22%3Atrue%2C%22tolerance%22%3A5%2C%22key%22%3A%22redlineSettings%22%7D'
                    WHERE NOT EXISTS ( SELECT 1 FROM Prefs WHERE key = 'redlineSettings');
                ";
                await _context.Database.ExecuteSqlRawAsync(sql);
            }
            catch (Exception e)
            {
                
            }
            
            // Ok is returned whether or not either batch threw, because both catch blocks discard
            // the exception.
            return Ok();
        }
    }
}
