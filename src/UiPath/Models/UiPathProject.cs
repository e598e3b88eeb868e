/*
 * Records that describe a UiPath project definition for Newtonsoft.Json, pairing typed settings
 * with sections kept as raw JSON objects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SherpaCore.Models;
using System.Collections.Generic;

namespace UiPathCnv.Business.UiPath.Models
{
    /// <summary>
    /// Parameter names follow the JSON keys' spelling, and webServices, entitiesStores,
    /// templateProjectData and publishData stay as untyped JObject values.
    /// </summary>
    internal record UiPathProject(
        string name,
        string description,
        string main,
        Dependencies dependencies,
        IEnumerable<JObject> webServices,
        IEnumerable<JObject> entitiesStores,
        string schemaVersion,
        string studioVersion,
        string projectVersion,
        RuntimeOptions runtimeOptions,
        DesignOptions designOptions,
        Arguments arguments,
        ExpressionLangEm expressionLanguage,
        IEnumerable<EntryPoint> entryPoints,
        bool isTemplate,
        JObject templateProjectData,
        JObject publishData,
        string targetFramework);

    /// <summary>
    /// JsonProperty binds each dotted package key, which cannot be a C# identifier, to a string
    /// parameter; the record names only these five packages.
    /// </summary>
    internal record Dependencies(
        [JsonProperty("UiPath.Excel.Activities")] string Excel_Activities,
        [JsonProperty("UiPath.Mail.Activities")] string Mail_Activities,
        [JsonProperty("UiPath.System.Activities")] string System_Activities,
        [JsonProperty("UiPath.UIAutomation.Activities")] string UIAutomation_Activities,
        [JsonProperty("UiPath.WebAPI.Activities")] string WebAPI_Activities);
}
