// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DataBaseFiles: the data and log files of a database.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class DataBaseFiles
    {
        public string DataFileName { get; set; }

        public string LogFileName { get; set; }
    }
}
