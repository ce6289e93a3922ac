using System;
using ws.velbeto.com.models;

namespace Example
{
    /// <summary>
    /// Adds a subscription with an API key credential, then records message states for that key
    /// and asks after each one whether the key is over its day limit.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // the stand-in store sees writes at once
            _DefaultValues.AddRefreshWaitMs = 0;
            _DefaultValues.DeleteRefreshWaitMs = 0;
            string res;

            SubscriptionEntry subscription = SubscriptionElsFunctions.AddSubscription(new SubscriptionEntry { Id = "Example-Shop", DisplayName = "Example Shop" }, out res);
            Console.WriteLine("AddSubscription: " + res + ", id " + subscription.Id);

            CredentialEntry credential = CredentialElsFunctions.AddCredential(new CredentialEntry { SubscriptionId = subscription.Id, AuthenticationType = 0, DayLimit = 3 }, out res);
            Console.WriteLine("AddCredential: " + res + ", API key " + credential.ApiKey + ", day limit " + credential.DayLimit);

            for (int message = 1; message <= 4; message++)
            {
                StateElsFunctions.CreateState(credential.ApiKey);
                string info;
                bool over = StateElsFunctions.CheckOverDayLimit(credential.ApiKey, credential.DayLimit, out info);
                Console.WriteLine("Message " + message + ": over day limit " + over + " (" + info + ")");
            }
        }
    }
}
