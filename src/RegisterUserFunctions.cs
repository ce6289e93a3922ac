/*
 * Registers a new user in a fixed order. It validates the form fields, normalizes login, email and
 * passwords, and uses LoginElsFunctions.SearchLogin to check that the login is free. It then
 * creates a Type 1 login with LoginElsFunctions.AddLogin, followed by a contact from
 * ContactElsFunctions.AddContact that is linked to the new login id. A failed check returns a
 * RegisterUserResult with State false and the reason, which also goes to res; an exception returns
 * null instead.
 */
using log4net;
using System;


namespace ws.velbeto.com.models
{
    public class RegisterUserFunctions
    {
        static readonly ILog log = LogManager.GetLogger(typeof(RegisterUserFunctions));

        public static RegisterUserResult RegisterNewUser(RegisterUserEntry ao, out string res)
        {
            // Starts as a failure so each early return only needs to set Reason.
            RegisterUserResult result = new RegisterUserResult() { State = false, Reason = "UNDEFINED" };

            try
            {
                // 1. do plausibility checks
                if (string.IsNullOrEmpty(ao.FirstName) || string.IsNullOrEmpty(ao.LastName) ||
                    string.IsNullOrEmpty(ao.Email) || string.IsNullOrEmpty(ao.Password) ||
                    string.IsNullOrEmpty(ao.PasswordCheck) || string.IsNullOrEmpty(ao.Login) ||
                    ao.FirstName.Length < 2 || ao.LastName.Length < 2 || ao.Email.Length < 7 ||
                    !ao.Email.Contains("@"))
                {
                    // Names and email are checked before trimming, so " a" passes as two
                    // characters. The email needs at least 7 characters and an "@".
                    log.Error("JSON invalid format (firstname, lastname, email invalid length or missing @!");
                    res = "INVALID JSON PARAMETER";
                    result.Reason = res;
                    return result;
                }

                // 2. trim and lowercase for internal reference
                ao.Email = ao.Email.ToLower().Trim();
                ao.Login = ao.Login.ToLower().Trim();
                ao.Password = ao.Password.Trim();
                ao.PasswordCheck = ao.PasswordCheck.Trim();

                // 3. check - login valid
                if (ao.Login.Length < 6 || ao.Password.Length < 6 || ao.Password != ao.PasswordCheck)
                {
                    // Checked after trimming, so "secret " counts as 6 characters and matches a
                    // check value of " secret".
                    log.Error("JSON invalid login / password (login length, password lenght or pw check not password");
                    res = "INVALID JSON PARAMETER";
                    result.Reason = res;
                    return result;
                }

                // 4.) check - login already exists
                LoginEntry le_check = LoginElsFunctions.SearchLogin(ao.Login, out res);
                // SearchLogin applies the same trim, lowercase and hash as AddLogin does for Type
                // 1, so an existing login with this name is found here.
                if (le_check != null)
                {
                    res = "LOGIN EXISTS";
                    log.Error(res);
                    result.Reason = res;
                    return result;
                }

                // 5.) create login (without an real external ID)
                LoginEntry le = LoginElsFunctions.AddLogin(
                            new LoginEntry()
                            {
                                Login = ao.Login,
                                Password = ao.Password,
                                Type = 1,  // normal user account
                            }, out res);
                // AddLogin hashes the login, encrypts the password and checks for duplicates again
                // before writing.
                if (le == null)
                {
                    res = "COULT NOT CREATE LOGIN: " + res;
                    log.Error(res);
                    result.Reason = res;
                    return result;
                }

                // 6) create the contact
                ContactEntry ce = ContactElsFunctions.AddContact(
                    new ContactEntry()
                    {
                        SubscriptionId = le.Id,
                        Email = ao.Email,
                        FirstName = ao.FirstName,
                        LastName = ao.LastName,
                        MobilePhone = ao.MobilePhone
                    }, out res);

                // If this step fails, the login written in step 5 stays stored; the result carries
                // only the reason.
                if (ce == null)
                {
                    res = "COULT NOT CREATE CONTACT ENTRY: " + res;
                    log.Error(res);
                    result.Reason = res;
                    return result;
                }

                res = "OK";
                result.State = true;
                result.Reason = res;
                result.LoginId = le.Id;
                // DisplayName is the first and last name joined by one space. LoginId and
                // ContactId let the caller reach both new records.
                result.DisplayName = ce.FirstName + " " + ce.LastName;
                result.ContactId = ce.Id;
                result.ApprovalToken = ce.ApprovalToken;

                return result;

            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                // Unlike the other failures, an exception returns null rather than a result
                // object.
                return null;
            }
        }

    }
}
