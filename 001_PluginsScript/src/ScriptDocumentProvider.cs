using System.Collections.Generic;
using System.IO;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using Foundation;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Script
{
    public class DocumentData
    {
        public DocumentInfo DocumentInfo { get; }
        public bool         IsPrivate    { get; }
        
        
        public DocumentData(DocumentInfo documentInfo, bool isPrivate)
        {
            DocumentInfo = documentInfo;
            IsPrivate    = isPrivate;
        }
    }
    /// <summary>
    /// Scripts are keyed by lowercased file name without extension, so "Safari.scpt" serves process
    /// "safari".
    /// </summary>
    public class ScriptDocumentProvider
    {
        /// <summary>
        /// Filled only by LoadScripts; two files differing only in case make Add throw.
        /// </summary>
        private static Dictionary<string, string> _processScripts = new Dictionary<string, string>();
        public static DocumentInfo GetDocument(ApplicationInfo applicationInfo)
        {
            return RunScriptForProcess(applicationInfo.ProcessName.ToLower())?.DocumentInfo;
        }

        /// <summary>
        /// Runs the whole script again, separately from GetDocument; false when no script matches
        /// or it fails.
        /// </summary>
        public static bool IsPrivate(string processName)
        {
            return RunScriptForProcess(processName.ToLower())?.IsPrivate ?? false;
        }

        private static DocumentData RunScriptForProcess(string processName)
        {
            if (_processScripts.ContainsKey(processName))
            {
                return RunScript(_processScripts[processName]);
            }

            return null;
        }
        /// <summary>
        /// The script must return a list of four items: type, title, document name, private flag.
        /// Fewer items make DescriptorAtIndex return null and throw.
        /// </summary>
        private static DocumentData RunScript(string script)
        {
            // The pool releases Objective-C objects created while the script runs on this thread.
            using (new NSAutoreleasePool())
            {
                using (var appleScript = new NSAppleScript(script))
                {
					NSDictionary error = null;
                    try
					{
						var output = appleScript.ExecuteAndReturnError(out error);
						try
						{
							// Logs the script source here; the error message itself is logged in
							// the outer finally.
							if (error != null && error.Count > 0)
							{
								ApplicationLog.WriteError("Error in script: "+script);
								return null;
							}

							string type;
							using (var typeDescriptor = output.DescriptorAtIndex(1))
							{
								type = typeDescriptor.StringValue;
							}

							string title;
							using (var titleDescriptor = output.DescriptorAtIndex(2))
							{
								title = titleDescriptor.StringValue;
							}

							string documentName;
							using (var documentNameDescriptor = output.DescriptorAtIndex(3))
							{
								documentName = documentNameDescriptor.StringValue;
							}

							bool isPrivate;
							using (var isPrivateDescriptor = output.DescriptorAtIndex(4))
							{
								isPrivate = isPrivateDescriptor.BooleanValue;
							}

							// The private flag is kept even when GetDocumentInfo yields null for
							// an unparsable web address.
							return new DocumentData(GetDocumentInfo(type, documentName, title), isPrivate);
						}
						finally
						{
							output?.Dispose();
						}
					}
					finally
					{
						// Runs after both success and early return, so the error dictionary is
						// always logged and disposed.
						if (error != null)
						{
							error.TryGetValue(new NSString("NSAppleScriptErrorMessage"), out var errorMessage);
							if (errorMessage != null) ApplicationLog.WriteError(errorMessage.ToString());
							error.Dispose();
						}
					}
				}
			}
        }

        private static DocumentInfo GetDocumentInfo(string type, string documentName, string title)
        {
            // Any other type string, including null, is treated as a file.
            if (type == "ManicTime/WebSites")
            {
                var url = UrlHelper.ExtractUrl(documentName);
                // A web document without a recognisable address falls through to return null.
                if (url!=null) return new DocumentInfo()
                {
                    DocumentGroupName = url.Host,
                    Title = title,
                    DocumentName =url.ToString(),
                    DocumentType = "ManicTime/WebSites",
                };
            }

            else
            {
                // For "/Users/a/notes.txt" the group is "notes.txt"; a path ending in a separator
                // gives an empty name, so the title is used.
                var fileName = Path.GetFileName(documentName);

                return new DocumentInfo()
                {
                    DocumentGroupName = string.IsNullOrEmpty(fileName) ? title : fileName,
                    Title             = title,
                    DocumentName      = documentName,
                    DocumentType      = "ManicTime/Files"
                };
            }

            return null;
        }

        /// <summary>
        /// Scripts directory in the plugin assembly directory
        /// </summary>
        private const string SCRIPT_DIR = "Scripts";

        internal static void LoadScripts(string assemblyDir)
        {
            string scriptDir = Path.Combine(assemblyDir, SCRIPT_DIR);
            // For all Files in Scripts
            foreach (var filePath in Directory.EnumerateFiles(scriptDir, "*.scpt"))
            {
                // Read the file to a string
                string script = File.ReadAllText(filePath);
                // Add the file name without extension and the file content to the dictionary
                _processScripts.Add(Path.GetFileNameWithoutExtension(filePath).ToLower(), script);
            }
        }
    }
}
