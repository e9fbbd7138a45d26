/// <summary>
/// Login request fields; ToString joins them into one line for logging.
/// </summary>
public class LoginRequestData
{
    public string code;
    public string token;
    public int type;
    public string weixin;
    public override string ToString()
    {
        return "code = "+code+",token="+token+",type="+type+",weixin="+weixin;
    }
}

public class WXUserRequestData
{
    public string userDeviceId;
    public string userName;
    public string userWxId;
    public string userPhone;
}
