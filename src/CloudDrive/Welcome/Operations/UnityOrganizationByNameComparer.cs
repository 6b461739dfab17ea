/*
 * Orders Unity organizations by name, case-insensitively, with null entries sorted before any
 * non-null one.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common.WebApi.Responses;

namespace CloudDrive.Welcome.Operations
{
    internal class UnityOrganizationByNameComparer : IComparer<UnityOrganizationsResponse.Organization>
    {
        public int Compare(UnityOrganizationsResponse.Organization x, UnityOrganizationsResponse.Organization y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            // A CaseInsensitiveComparer built without arguments uses the current thread culture,
            // so names such as "acme" and "Acme" compare equal.
            return mNameComparer.Compare(x.Name, y.Name);
        }
        
        private static CaseInsensitiveComparer mNameComparer = new CaseInsensitiveComparer();
    }
}
