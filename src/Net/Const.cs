/// <summary>
/// Settings: every address is this machine's, on the server stand-in's default ports.
/// </summary>
public static class Const
{
    public static string ServerHost = "127.0.0.1";
    public static int ServerPort = 9527;
    public static string ChatRecordUploadUrl = "http://127.0.0.1:9528/record/upload";
    public static string ChatRecordDownloadUrl = "http://127.0.0.1:9528/record/";
    public static string Account = "alice";
    public static float RespTimeOut = 10;
}
