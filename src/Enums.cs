namespace UiPathCnv.Business
{
    /// <summary>
    /// The direction of a workflow argument, named after its source element types.
    /// </summary>
    internal enum ArgumentDirectionEm
    {
        InArgument,
        OutArgument,
        InOutArgument,
    }
}

namespace UiPathCnv.Business.Sherpa
{
    /// <summary>
    ///Explaine: in sherpa activity that has no associate ex messagebox. To display error in sherpa app. 
    ///You need use setter SetStatus(UiPathXml.XBlock uipXBlok, ConvertStatusEm.Exception)
    /// </summary>
    public enum ConvertStatusEm
    {
        Ok,
        Unconverted,
        HalfConverted,
        Commented,
        Exception
    }
}
