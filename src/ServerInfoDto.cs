/// <summary>
/// Plain holder for three Facebook settings strings, each null until set.
/// </summary>
public class ServerInfoDto
{
    public string fbAppId = null;
    public string fbSecureCanvasBaseUrl = null;
    public string fbDefaultPermissions = null;
}
