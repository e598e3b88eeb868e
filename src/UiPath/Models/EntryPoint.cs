/*
 * Defines the record that pairs a workflow file path with an identifier and its input and output
 * JSON objects.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace UiPathCnv.Business.UiPath.Models
{
    internal record EntryPoint(string filePath, Guid uniqueId, IEnumerable<JObject> input, IEnumerable<JObject> output);
}
