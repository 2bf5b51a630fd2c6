// Small replacement for the Forms9Patch package (no registry serves it): only the members the app calls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Forms9Patch
{
    /// <summary>Image sources read from the embedded resources of an assembly.</summary>
    public static class ImageSource
    {
        /// <summary>
        /// The image with the id resourceId (no extension) among the embedded resources of assembly,
        /// by default the calling assembly (then any loaded assembly, in case the caller was
        /// inlined). The resource is named resourceId, resourceId.ext or resourceId@Nx.ext; the
        /// largest scale wins. The result is a StreamImageSource that opens a
        /// fresh stream on every call, or gives a null stream when no such resource exists. Its
        /// AutomationId is resourceId, so a text-only screen can name the image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Xamarin.Forms.ImageSource FromMultiResource(string resourceId, Assembly assembly = null)
        {
            Assembly[] candidates = assembly != null ? new[] { assembly }
                : new[] { Assembly.GetCallingAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies()).ToArray();
            string name = null;
            foreach (Assembly candidate in candidates.Where(a => !a.IsDynamic))
            {
                assembly = candidate;
                if ((name = FindResource(candidate, resourceId)) != null)
                    break;
            }
            var source = new StreamImageSource
            {
                Stream = token => Task.FromResult(name == null ? null : assembly.GetManifestResourceStream(name))
            };
            if (!string.IsNullOrEmpty(resourceId))
                source.AutomationId = resourceId;
            return source;
        }

        static string FindResource(Assembly assembly, string resourceId)
        {
            if (string.IsNullOrEmpty(resourceId))
                return null;
            var pattern = new Regex("^" + Regex.Escape(resourceId) + @"(?:@(\d+(?:\.\d+)?)x)?(?:\.[A-Za-z0-9]+)?$");
            return assembly.GetManifestResourceNames()
                .Select(n => (name: n, match: pattern.Match(n)))
                .Where(c => c.match.Success)
                .OrderByDescending(c => c.match.Groups[1].Success
                    ? double.Parse(c.match.Groups[1].Value, CultureInfo.InvariantCulture) : 1)
                .Select(c => c.name)
                .FirstOrDefault();
        }
    }
}
