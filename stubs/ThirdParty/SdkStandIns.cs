// Plain stand-ins for the SDKs the game calls (Helpshift, Kiip, Crittercism): each call is logged, since
// there is no help desk, reward or crash-report service here.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk _instance;

        public static HelpshiftSdk getInstance()
        {
            if (_instance == null)
                _instance = new HelpshiftSdk();
            return _instance;
        }

        public void install()
        {
            Debug.Log("Helpshift stand-in: install");
        }

        public void updateMetaData(Dictionary<string, object> metaData)
        {
            Debug.Log("Helpshift stand-in: metadata " + string.Join(", ", metaData.Keys));
        }

        public void showFAQs()
        {
            Debug.Log("Helpshift stand-in: show FAQs");
        }

        public void showFAQSection(string sectionPublishId)
        {
            Debug.Log("Helpshift stand-in: show FAQ section " + sectionPublishId);
        }
    }
}

public static class Kiip
{
    public static void saveMoment(string momentId)
    {
        Debug.Log("Kiip stand-in: moment " + momentId);
    }
}

public static class CrittercismIOS
{
    public static void LeaveBreadcrumb(string breadcrumb)
    {
        Debug.Log("Crittercism stand-in: breadcrumb " + breadcrumb);
    }
}

public static class CrittercismAndroid
{
    public static void SetUsername(string username)
    {
        Debug.Log("Crittercism stand-in: user " + username);
    }
}
