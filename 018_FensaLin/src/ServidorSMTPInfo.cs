/// <summary>
/// Holds SMTP server settings: host, credentials, port and an SSL flag. No defaults are set, so
/// Port starts at 0.
/// </summary>
public class ServidorSMTPInfo
{
    #region Constructor

    public ServidorSMTPInfo()
	{	}

    #endregion

    #region Propiedades

    public string HostName { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public int Port { get; set; }
    public bool SSL { get; set; }
    #endregion
}
