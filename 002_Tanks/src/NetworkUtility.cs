/*
 * Runs login and registration as a chain of static callbacks on Query.instance and ends by handing
 * one LoginResult to the caller. Both entry paths keep the caller's callback in the shared static
 * loginCallback. On success they load static data and then report Query.instance.CurrentUser. On
 * any error they hide ActionScreen and report the error string. Since there is only one callback
 * field, a second request started before the first finishes replaces the first caller's callback.
 */
using Tanks;
using UnityEngine;

public class NetworkUtility
{
    public static LoginCallback loginCallback;
    
    public NetworkUtility()
    {
    }

    public static void RegisterUser(UserType type, string nick, string data, LoginCallback callback = null)
    {
        Query.instance.ClientValidation(RegisterUserOnClientValidation, type, nick, data, callback);
    }
    
    public static void RegisterUserOnClientValidation(UserType type, string nick, string data, LoginCallback callback = null)
    {
        loginCallback = callback;
        Query.instance.GetUser(nick, OnLoginUser, LoginUserError);
    }

    private static void RegisterComplete(LoginResult result)
    {
        if (loginCallback != null)
        {
            loginCallback(result);
            loginCallback = null;
        }
    }

    #region Login

    public static void Login(UserType type, string nick, string data, LoginCallback callback = null)
    {
        loginCallback = callback;
        Query.instance.login(LoginOnClientValidation, type, nick, data, callback);
    }

    public static void LoginOnClientValidation(UserType type, string nick, string data, LoginCallback callback = null)
    {
        loginCallback = callback;
        Query.instance.LogUser(OnLoginUser, LoginUserError, data);
    }

    public static void LoginComplete(LoginResult result)
    {
        // The null check lets callers leave out the callback. Clearing it after the call means any
        // later result for the same request is dropped and never reported twice.
        if (loginCallback != null)
        {
            loginCallback(result);
            loginCallback = null;
        }
    }

    private static void OnLoginUser()
    {
        // A successful login or registration is not reported yet. The caller hears back only after
        // LoadStatic reaches onGetStatic or getStaticError.
        Query.instance.LoadStatic(onGetStatic, getStaticError);
    }

    private static void LoginUserError(string s)
    {
        ActionScreen.Hide();
        LoginResult result = new LoginResult();
        result.error = s;
        LoginComplete(result);
    }

    private static void onGetStatic()
    {
        LoginResult result = new LoginResult();
        result.user = Query.instance.CurrentUser;
        LoginComplete(result);
    }

    private static void getStaticError(string s)
    {
        LoginUserError(s);
    }

    #endregion
}

public class LoginResult
{
    public string error;
    public User user;
    
    public bool s;
}
