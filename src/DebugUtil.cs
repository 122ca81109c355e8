/*
 * Logs a message and writes it into the Text components on two named scene objects, each in its
 * own try so a failure on the first still lets the second update.
 */
using UnityEngine;
using UnityEngine.UI;

class DebugUtil
{
    //★sample show Msg

    public static void ShowMsg(string data)
    {
        Debug.Log("LoginCallback success1 : " + data);
        try
        {
            // If no object has this name, Find returns null, so GetComponent throws and the catch
            // logs instead.
            Text ss = GameObject.Find("showMsgText").GetComponent<Text>();
            Debug.Log(ss);
            if(ss!=null)
            {
                ss.text = data;
            }         
        }
        catch
        {
            Debug.Log("showText exception " + data);
        }
        try
        {
            Text ss = GameObject.Find("showMsgText2").GetComponent<Text>();
            Debug.Log(ss);
            if (ss != null)
            {
                ss.text = data;
            }
        }
        catch
        {
            Debug.Log("show2Text exception " + data);
        }
    }

}
