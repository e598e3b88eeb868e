/*
 * Groups a project's design settings: two strings, the library and process option records, raw
 * JSON file entries and a flag. The constructor only assigns references. Deconstruct hands the six
 * values back in constructor order, so positional unpacking depends on that order.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

#nullable enable

namespace UiPathCnv.Business.UiPath.Models
{
    internal record DesignOptions
    {
        /// <summary>
        /// No argument is checked here. The nullable annotations only warn at compile time, so a
        /// null passed in is stored as is.
        /// </summary>
        public DesignOptions(string projectProfile, string outputType, LibraryOptions libraryOptions, ProcessOptions processOptions, IEnumerable<JObject> fileInfoCollection, bool modernBehavior)
        {
            this.projectProfile = projectProfile;
            this.outputType = outputType;
            this.libraryOptions = libraryOptions;
            this.processOptions = processOptions;
            this.fileInfoCollection = fileInfoCollection;
            this.modernBehavior = modernBehavior;
        }

        public string projectProfile { get; init; }
        public string outputType { get; init; }
        public LibraryOptions libraryOptions { get; init; }
        public ProcessOptions processOptions { get; init; }
        public IEnumerable<JObject> fileInfoCollection { get; init; }
        public bool modernBehavior { get; init; }

        public void Deconstruct(out string projectProfile, out string outputType, out LibraryOptions libraryOptions, out ProcessOptions processOptions, out IEnumerable<JObject> fileInfoCollection, out bool modernBehavior)
        {
            projectProfile = this.projectProfile;
            outputType = this.outputType;
            libraryOptions = this.libraryOptions;
            processOptions = this.processOptions;
            fileInfoCollection = this.fileInfoCollection;
            modernBehavior = this.modernBehavior;
        }
    }
}
