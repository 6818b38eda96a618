using LitJson;

public static class COS
{
    public enum OPType { upload, load }
}

public class COSData
{
    public COS.OPType type;
    public COSManager.FileType fileType;
    public string fileId;
    public string fileUrl;
}

public static class COSManager
{
    public enum FileType { image, video }

    /// <summary>
    /// Where files for the cloud store are kept.
    /// </summary>
    public static string GetDirectory()
    {
        return Util.DataPath + "cos/";
    }
}

/// <summary>
/// A cloud-store upload or download run by the platform; its answer gives an error, a message, the
/// local file path and the file id.
/// </summary>
public class WaitForCOS : WaitForSDKMessage
{
    public string Error;
    public string ErrorMsg;
    public string FilePath;
    public string FileId;

    public WaitForCOS(COSData data) : base("COS")
    {
        mReqData["type"] = (int)data.type;
        mReqData["fileType"] = (int)data.fileType;
        mReqData["fileId"] = data.fileId;
        mReqData["fileUrl"] = data.fileUrl;
        SendMessage();
    }

    internal override void Complete(int code, JsonData respData)
    {
        Error = Read(respData, "error");
        ErrorMsg = Read(respData, "msg");
        FilePath = Read(respData, "filePath");
        FileId = Read(respData, "fileId");
        base.Complete(code, respData);
    }

    static string Read(JsonData data, string key)
    {
        return data != null && data.ContainsKey(key) && data[key] != null ? data[key].ToString() : null;
    }
}
