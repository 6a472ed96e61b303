/*
 * Pages through a local desktop search service over HTTP and collects the file results it returns.
 * The service's base URL is read from the current user's registry and cached in a static field,
 * and every instance shares it along with one WebClient. A caller runs InitQuery to reset
 * per-query state, calls Query repeatedly until it returns true, then takes the collected items
 * from Retrieve. Each Query call fetches one page of up to 20 XML results, starting at the running
 * count of results seen so far. It cleans the response to printable ASCII and adds each new file
 * result, skipping URLs already collected.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Net;
using Microsoft.Win32;

namespace GdsAttachments
{
    public class GdsDataRetrieve
    {
        /// <summary>
        /// Query ends the paging once this many consecutive calls have added nothing; because the
        /// test is greater-than, that happens on the 21st empty call.
        /// </summary>
        private const int MaxEmptyQuery = 20;

        public delegate void OnDocRetrieve(int nDocRead, int docSelected);
        public delegate void OnWordRetrieve(int nWordRetrieved);

        const string GoogleRegKey = "Software\\Google\\Google Desktop\\API";
        const string GoogleRegValue = "search_url";

        private static WebClient m_wc = new WebClient();
        private static string m_gQuery = null;

        private int m_nItemsReceived = 0;
        private ArrayList m_results = null;
        /// <summary>
        /// Keyed by result URL only, with null values, so a file returned on more than one page is
        /// kept once.
        /// </summary>
        private SortedList m_urls = null;
        /// <summary>
        /// Number of consecutive Query calls that added no new result; any call that adds one
        /// resets it to zero.
        /// </summary>
        private int m_nEmpty = 0;
        private string m_query= null;

        /// <summary>
        /// Check whether Google Desktop Search is running and its search is queryable.
        /// </summary>
        public static bool IsAlive
        {
            get
            {
                bool ret = false;
                // Without a registered search URL there is nothing to probe, so the result stays
                // false.
                if (GoogleQuery != null)
                {
                    try
                    {
                        StreamReader reader = new StreamReader(m_wc.OpenRead(GoogleQuery));
                        string msg = reader.ReadToEnd();
                        reader.Close();
                        // The service counts as alive only if its page contains this text; any
                        // failure to open or read it also gives false.
                        ret = (msg.LastIndexOf("Google Desktop Search Browser Requirements") > -1);
                    }
                    catch
                    {
                        ret =false;
                    }
                }
                return ret;
            }
        }
        public bool InitQuery(string query)
        {
            // InitQuery must run before Query and Retrieve, since it creates the lists they use;
            // it resets the state even when it returns false because no search URL is registered.
            bool ret = GoogleQuery != null;
            m_nItemsReceived = 0;
            m_results = new ArrayList();
            m_urls = new SortedList();
            m_nEmpty = 0;
            m_query = query;
            return ret;
        }

        public bool Query(out int nItemRetrieved, out int nMaxItems)
        {
            int nTotal;
            int results = m_results.Count;
            bool ret = RetrieveFiles(m_query, ref m_nItemsReceived,out nTotal, m_results, m_urls);
            // For example, if the list held 40 items before the call and still holds 40 after it,
            // the empty streak grows by one.
            m_nEmpty = (results == m_results.Count ? m_nEmpty + 1 : 0);
            nItemRetrieved = m_nItemsReceived;
            nMaxItems  = nTotal;
            return ret || ( m_nEmpty > MaxEmptyQuery);
        }

        public FileItem[] Retrieve()
        {
            return (FileItem[])m_results.ToArray(typeof(FileItem));
        }

        public int NumEntries(string query)
        {
            return QueryNumEntries(query);
        }

        private bool RetrieveFiles(string query, ref int start, out int nTotItems,
            ArrayList results, SortedList urls)
        {
            XmlTextReader reader =QueryGds(query, start);

            bool bFile=false;
            // Defaults to 1, so a page without a results count ends the paging once at least one
            // result has been seen.
            nTotItems = 1;
            string category = "";
            string strTitle = "";
            string pageURL = "";
            string cacheURL = "";

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The switch compares by value; a name that is not in the intern pool gives
                    // null and falls to default.
                    switch (string.IsInterned(reader.Name))
                    {
                        case "results":
                            nTotItems = Convert.ToInt32(reader.GetAttribute("count"));
                            break;
                        case "category":
                            // Start counts results of every category, so the next page begins
                            // after all results on this one, not only after the files.
                            start++;
                            // Each of these Read calls moves from the element to its text node,
                            // whose Value is the element's text.
                            reader.Read();
                            category = reader.Value;
                            bFile = true;
                            break;
                        case "title":
                            reader.Read();
                            strTitle = reader.Value;
                            break;
                        case "url":
                            reader.Read();
                            pageURL = reader.Value;
                            break;
                        case "cache_url":
                            reader.Read();
                            cacheURL = reader.Value;
                            // Relies on category, title and url coming before cache_url within one
                            // result, since the last values read are the ones stored.
                            if (category == "file")
                            {
                                if (!urls.ContainsKey(pageURL))
                                {
                                    FileItem item = new FileItem(pageURL, strTitle, cacheURL);
                                    results.Add(item);
                                    urls.Add(pageURL, null);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            reader.Close();
            // Paging is done when start has reached the reported total, or when the page held no
            // result at all.
            return (start >= nTotItems) || !bFile;
        }

        private int QueryNumEntries(string query)
        {
            XmlTextReader reader = QueryGds(query,0);
            int nEntries = 0;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (string.IsInterned(reader.Name))
                    {
                        case "results":
                            nEntries = Convert.ToInt32(reader.GetAttribute("count"));
                            break;
                        default:
                            break;
                    }
                    // Stops at the first results element with a positive count; a count of zero
                    // keeps reading, and the method then returns 0.
                    if (nEntries > 0)
                    {
                        break;
                    }
                }
            }
            reader.Close();
            return nEntries;
        }

        private XmlTextReader QueryGds(string query, int start)
        {
            // Each request asks for XML and at most 20 results, beginning at offset start.
            string str =  
                GoogleQuery + query +
                "&flags=512&format=xml&start=" + start.ToString() +
                "&num=20";

            XmlTextReader reader = new XmlTextReader(ParsedFile(str));
            // With no resolver, external resources referenced by the document are not fetched.
            reader.XmlResolver = null;
            return reader;
        }

        private Stream ParsedFile(string query)
        {
            StreamReader reader = new StreamReader(m_wc.OpenRead(query));
            string buffer = reader.ReadToEnd();
            reader.Close();
            byte[] arr = new byte[buffer.Length];
            for (int i = 0; i < buffer.Length; i++)
            {
                // Every character outside 0x20 to 0x7E becomes a space, one byte per character.
                // The reader therefore sees only that range, and line breaks become spaces.
                if (buffer[i] < 0x20 || buffer[i] > 0x7e)
                {
                    arr[i] = 0x20;
                }
                else
                {
                    arr[i] = (byte)buffer[i];
                }
            }
            return new MemoryStream(arr);
        }


        private static string GoogleQuery
        {
            get
            {
                // Only a found value is cached; while the key or value is missing, each access
                // reads the registry again.
                if (m_gQuery == null)
                {
                RegistryKey rKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GoogleRegKey);
                if (rKey != null)
                {
                    m_gQuery = (string)rKey.GetValue(GoogleRegValue);
                    rKey.Close();
                }
                }
                return m_gQuery;
            }
        }
    }
}
