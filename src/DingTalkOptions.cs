/*
 * Settings bound from the DingTalk configuration section; Apps maps a key such as "Default" to one
 * app's client credentials.
 */
using System.Collections.Generic;

namespace IxvoLio.Abp.DingTalk;

public class DingTalkOptions
{
    public string CorpId { get; set; }

    public string ApiToken { get; set; }

    public Dictionary<string, DingTalkApp> Apps { get; set; } = new();
    
}

public class DingTalkApp
{
    public string AppId { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }
}
