/*
 * Links the game to the portal's JavaScript API in the host page. `Start` evaluates script that
 * asks the portal support object to initialise and call back `OnKongregateAPILoaded`. It also
 * registers a login listener that sends `OnKongregateUserSignedIn`. Both callbacks get one
 * "id|name|token" string, split on '|', and store the three parts in the public fields. The
 * sign-in callback also passes the username to the root object "Game", if it exists.
 */
using System;

[System.Serializable]
public class Kong : UnityEngine.MonoBehaviour
{
    public bool isKongregate;
    public int userId;
    public string username = "Guest";
    public string gameAuthToken = string.Empty;
    public virtual void  Start (){
        // The check for `undefined` means the init call only runs when the page provides the
        // support object.
        UnityEngine.Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){" + " kongregateUnitySupport.initAPI('MyUnityObject', 'OnKongregateAPILoaded');" + "};");
        UnityEngine.Application.ExternalEval("kongregate.services.addEventListener('login', function(){" + "   var services = kongregate.services;" + "   var params=[services.getUserId(), services.getUsername(), services.getGameAuthToken()].join('|');" + "   kongregateUnitySupport.getUnityObject().SendMessage('MyUnityObject', 'OnKongregateUserSignedIn', params);" + "});");
    }

    public virtual void  OnKongregateAPILoaded (object userInfoString){
        isKongregate = true;
        // The string must hold at least three '|'-separated parts, since indices 0 to 2 are read
        // without checking.
        string[] userInfo = System.Convert.ToString(userInfoString).Split('|');
        userId = UnityScript.Lang.UnityBuiltins.parseInt(userInfo[0]);
        username = userInfo[1];
        gameAuthToken = userInfo[2];
        UnityEngine.Application.ExternalCall("kongregate.stats.submit", "Loaded", 1);
    }

    public virtual void  OnKongregateUserSignedIn (object userInfoString){
        string[] userInfo = System.Convert.ToString(userInfoString).Split('|');
        userId = UnityScript.Lang.UnityBuiltins.parseInt(userInfo[0]);
        username = userInfo[1];
        gameAuthToken = userInfo[2];
        // The leading "/" makes `Find` search from the scene root, not among this object's
        // children.
        UnityEngine.Transform gameGameObject = transform.Find("/Game");
        // If "Game" is missing, the user fields are still updated but no one is told.
        if (gameGameObject)
            gameGameObject.gameObject.SendMessage("SetUserSignedIn", username);
    }

    public virtual void  Main (){
        // Asks Unity to keep this object when a new scene loads, so the login state stays.
        UnityEngine.Object.DontDestroyOnLoad(this);
    }
}
