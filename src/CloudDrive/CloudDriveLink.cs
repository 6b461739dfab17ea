/*
 * Recognizes drive open links and extracts an organization name and a workspace name from them.
 * IsOpenLink is a plain prefix test used while reading arguments. GetWorkspace parses the link as
 * a URI. It returns null unless the path has exactly two parts and both are usable as single
 * folder names.
 */
using System;
using System.IO;
using Codice.Utils;

namespace CloudDrive
{
    internal static class CloudDriveLink
    {
        internal static bool IsOpenLink(string command)
        {
            if (command == null)
                return false;

            return command.StartsWith(OPEN_COMMAND);
        }

        internal static Workspace GetWorkspace(string command)
        {
            // The Uri constructor throws UriFormatException for a string it cannot parse, and that
            // exception is not caught here.
            Uri uri = new Uri(command);
            if (uri.Segments.Length != 3)
                return null;

            string organizationName = GetSegmentValue(uri.Segments[1]);
            string workspaceName = GetSegmentValue(uri.Segments[2]);

            // An empty segment fails the folder-name check, so the returned names are never empty.
            if (!IsFolderName(organizationName) || !IsFolderName(workspaceName))
                return null;

            return new Workspace(organizationName, workspaceName);
        }

        static bool IsFolderName(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (value == "." || value == "..")
                return false;

            // '/' is an invalid file-name character, so a decoded "%2F" cannot make one name span
            // two folders.
            return value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        static string GetSegmentValue(string segment)
        {
            if (string.IsNullOrEmpty(segment))
                return null;

            // Trims the slash first, then decodes, so "my%20org/" becomes "my org".
            return HttpUtility.UrlDecode(segment.Trim('/'));
        }

        internal record Workspace(
            string OrganizationName,
            string WorkspaceName);

        const string OPEN_COMMAND = "branomex://open";
        const string CLOUD_DRIVE_PREFIX = "branomex://";
    }
}
