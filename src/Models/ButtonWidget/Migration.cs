namespace CyleRia.Models.ButtonWidget
{
    public partial class Migration
    {
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }
    }
}
