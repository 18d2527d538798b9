namespace VelreLia.AddIn.Express
{
    public enum InitialVelreLiaAction
    {
        None,
        UploadRequest,
        AddFiles,
        Dms4Legal,
        Integration,
        Convert
    }

    /// <summary>
    /// How a message goes out: with files, with a request, or traditionally.
    /// </summary>
    public enum SendMethod
    {
        WithFiles,
        WithRequest,
        Traditional
    }
}
