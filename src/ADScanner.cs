using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace SwatLauncher
{
    public class ADScanner
    {
        /// <summary>
        /// The result is empty when no matching computer has a host name.
        /// </summary>
        public List<(string DisplayName, string Description)> ScanDomainForServers(string domainName)
        {
            List<(string DisplayName, string Description)> results = new List<(string DisplayName, string Description)>();
            
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry($"LDAP://{domainName}"))
                using (DirectorySearcher searcher = new DirectorySearcher(entry))
                {
                    // The filter is an LDAP wildcard match, so an OS string containing "Windows"
                    // followed later by "server" matches.
                    searcher.Filter = "(&(objectClass=computer)(operatingSystem=*Windows*server*))";  // Query for computers with "Windows Server" in the OS
                    searcher.PropertiesToLoad.Add("dNSHostName");  // Add the dNSHostName attribute for server names
                    searcher.PropertiesToLoad.Add("description");  // Add the description attribute for additional information

                    // The result collection holds native search handles, so it is disposed too.
                    using (SearchResultCollection searchResults = searcher.FindAll())
                    foreach (SearchResult result in searchResults)
                    {
                        if (result.Properties.Contains("dNSHostName"))
                        {
                            // Only entries with a DNS host name are returned, so a computer object
                            // without one is skipped; the first value is used.
                            string serverName = result.Properties["dNSHostName"][0].ToString();
                            // A missing description becomes an empty string rather than null.
                            string description = result.Properties.Contains("description") ? result.Properties["description"][0].ToString() : "";  // Get the description if available

                            // Add both the server name and description to the results
                            results.Add((serverName, description));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error scanning AD: " + ex.Message);
                // The error is logged and then rethrown, so callers get the exception, not a
                // partial list.
                throw;
            }

            return results;
        }
    }



}
