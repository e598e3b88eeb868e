/*
 * Holds a workflow's input and output argument lists as raw JSON objects. The constructor stores
 * both sequences as given, and Deconstruct returns them in the same order for tuple-style
 * unpacking.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

#nullable enable

namespace UiPathCnv.Business.UiPath.Models
{
    internal record Arguments
    {
        public Arguments(IEnumerable<JObject> input, IEnumerable<JObject> output)
        {
            this.input = input;
            this.output = output;
        }

        public IEnumerable<JObject> input { get; init; }
        public IEnumerable<JObject> output { get; init; }

        public void Deconstruct(out IEnumerable<JObject> input, out IEnumerable<JObject> output)
        {
            input = this.input;
            output = this.output;
        }
    }
}
