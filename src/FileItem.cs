/*
 * Bundles a file's url, name and text url; ToString gives only the last path segment of url, so
 * "a\b\report.doc" shows as "report.doc".
 */
using System.IO;
namespace GdsAttachments
{
    public class FileItem
    {
        public string url;
        public string fileName;
        public string textUrl;
        public FileItem(string url, string fileName, string textUrl)
        {
            this.fileName = fileName;
            this.url = url;
            this.textUrl = textUrl;
        }
        public override string ToString()
        {
            return Path.GetFileName(url);
        }

    }
}
