/*
 * The login's two callbacks: LoginDelegate carries a registration or a login on once the client version is
 * validated (Query.login, Query.ClientValidation), and LoginCallback hands its LoginResult back to the caller
 * (NetworkUtility).
 */
using Tanks;

public delegate void LoginCallback(LoginResult result);

public delegate void LoginDelegate(UserType type, string nick, string data, LoginCallback callback);
