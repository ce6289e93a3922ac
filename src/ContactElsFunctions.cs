/*
 * Static helpers that read and write ContactEntry documents in Elasticsearch through the NEST
 * client returned by ElsBasics.getClient. Reads go to the ConfigAliasR alias and writes to
 * ConfigAliasW. Failures are logged and returned as null or false, with a status text in the out
 * parameter res where there is one. Adding, updating, re-issuing the approval token and deleting
 * also record an entry through ApiLogElsFunctions.AddApiLog, and then overwrite the res that call
 * set. Email lookups match on a hash of the lowercased, trimmed address, so AddContact and
 * UpdateContact store EmailHash from the address normalised the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using log4net;
using Nest;

namespace ws.velbeto.com.models
{
    public class ContactElsFunctions
    {
        /// <summary>
        /// Shared log4net logger for every method in this class; not-found and validation failures
        /// go to Error, counts and found entries go to Debug.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ContactElsFunctions));
        private static bool isDebug = true;

        /// <summary>
        /// Runs a match_all query on the read alias and returns at most the first 10000 documents.
        /// elsUrls is handed to getClient, and an empty value is the default. A search with no hits
        /// yields an empty list rather than null, because ToList always builds a list. Any
        /// exception is logged and turns into null.
        /// </summary>
        public static List<ContactEntry> GetAllContacts(string elsUrls = "")
        {
            try
            {
                var response = ElsBasics.getClient(elsUrls).Search<ContactEntry>(s => s
                .Index(ElsBasics.ConfigAliasR)
                .From(0)
                .Size(10000)
                .Query(q => q
                    .MatchAll()));
                var Contacts = response.Documents.ToList();

                if (Contacts != null)
                {
                    log.Debug("Number of all entries: " + Contacts.Count().ToString());
                    return Contacts;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception err)
            {
                log.Error("ContactEntry Exception: " + err.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null at once for a null or empty id, without calling the client.
        /// </summary>
        public static List<ContactEntry> GetContactBySubscriptionId(string subscriptionId)
        {
            if (string.IsNullOrEmpty(subscriptionId))
            {
                log.Error("Missing parameter value!");
                return null;
            }

            try
            {
                var client = ElsBasics.getClient();

                // The id is lowercased before the term query, and term queries are not analysed,
                // so a match needs a stored SubscriptionId that equals this lowercased form
                // exactly. Size 5 caps the result at five contacts.
                subscriptionId = subscriptionId.ToLower();

                var response = client.Search<ContactEntry>(s => s
                .Index(ElsBasics.ConfigAliasR)
                .From(0)
                .Size(5)
                    .Query(q => q
                     .Term(p => p.SubscriptionId, subscriptionId)));
                var Contacts = response.Documents.ToList();

                if (Contacts != null)
                {
                    log.Debug("Number of all entries: " + Contacts.Count().ToString());
                    return Contacts;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                return null;
            }
        }

        /// <summary>
        /// Direct get by document id on the read alias. When no document has that id, Source is
        /// null and the method returns null. Exceptions also give null, so a caller cannot tell
        /// them apart from a missing contact.
        /// </summary>
        public static ContactEntry GetContact(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                log.Error("Missing id value!");
                return null;
            }

            try
            {
                ContactEntry ContactObject = ElsBasics.getClient().Get<ContactEntry>(g => g
               .Index(ElsBasics.ConfigAliasR)
                  .Id(Id)).Source;


                if (ContactObject != null)
                {
                    log.Debug("Found ContactEntry: " + ContactObject.Email);
                    return ContactObject;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                return null;
            }
        }

        /// <summary>
        /// Both names are required, and res is set on every path: "QUERY PARAMETER MISSING", "KEY
        /// NOT FOUND", "OK FOUND" or the exception message.
        /// </summary>
        public static List<ContactEntry> QueryContactByName(string ContactFirstQuery, string ContactLastQuery, out string res)
        {
            try
            {
                if (string.IsNullOrEmpty(ContactFirstQuery) || string.IsNullOrEmpty(ContactLastQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }

                // Both values are lowercased and trimmed before the exact-term match, so " Anna "
                // becomes "anna".
                ContactFirstQuery = ContactFirstQuery.ToLower().Trim();
                ContactLastQuery = ContactLastQuery.ToLower().Trim();

                var client = ElsBasics.getClient();
                // The two term clauses joined with && form a bool query in which both must match.
                // Size 2 returns at most two contacts even when more share the name.
                var response = client.Search<ContactEntry>(s => s
                .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(2)
                    .Query(q => q
                     .Term(p => p.FirstName, ContactFirstQuery) &&
                     q.Term(p => p.LastName, ContactLastQuery)));
                var ContactList = response.Documents.ToList();

                if (ContactList.Count == 0)
                {
                    log.Error("Contact not found!");
                    res = "KEY NOT FOUND";
                    return null;
                }
                else
                {
                    log.Debug("FOUND Number of existing first/lastname matches: " + ContactList.Count.ToString());
                    res = "OK FOUND";
                    return ContactList;
                }
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                res = err.Message;
                return null;
            }
        }

        /// <summary>
        /// Looks a contact up by its email hash rather than the plain address, with the same res
        /// values as QueryContactByName.
        /// </summary>
        public static List<ContactEntry> QueryContactByEmail(string ContactEmailQuery, out string res)
        {
            try
            {
                if (string.IsNullOrEmpty(ContactEmailQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }

                ContactEmailQuery = ContactEmailQuery.ToLower().Trim();

                var emailHash = crypto.hashForElsString(ContactEmailQuery);

                var client = ElsBasics.getClient();
                var response = client.Search<ContactEntry>(s => s
                .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(2)
                    .Query(q => q
                     .Term(p => p.EmailHash, emailHash)));
                // Size 2 above means at most two contacts come back. AddContact depends on this
                // method returning null, not an empty list, when nothing is found.
                var ContactList = response.Documents.ToList();

                if (ContactList.Count == 0)
                {
                    log.Error("Contact not found!");
                    res = "KEY NOT FOUND";
                    return null;
                }
                else
                {
                    log.Debug("FOUND Number of existing emails: " + ContactList.Count.ToString());
                    res = "OK FOUND";
                    return ContactList;
                }
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                res = err.Message;
                return null;
            }
        }

        /// <summary>
        /// Unlike the name and email lookups, the company value is only trimmed, not lowercased.
        /// The exact term match therefore needs the same case as the stored CompanyName.
        /// </summary>
        public static List<ContactEntry> QueryContactByCompany(string ContactCompanyQuery, out string res)
        {
            try
            {
                if (string.IsNullOrEmpty(ContactCompanyQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }

                ContactCompanyQuery = ContactCompanyQuery.Trim();

                var client = ElsBasics.getClient();
                var response = client.Search<ContactEntry>(s => s
                .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(2)
                    .Query(q => q
                     .Term(p => p.CompanyName, ContactCompanyQuery)));
                var ContactList = response.Documents.ToList();

                if (ContactList.Count == 0)
                {
                    log.Error("Contact not found!");
                    res = "KEY NOT FOUND";
                    return null;
                }
                else
                {
                    log.Debug("FOUND Number of existing emails: " + ContactList.Count.ToString());
                    res = "OK FOUND";
                    return ContactList;
                }
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                res = err.Message;
                return null;
            }
        }

        /// <summary>
        /// Deletes one contact by id through the write alias, or every contact when Id is exactly
        /// "DELETEALL". It returns true on deletion, and res ends up as "ALL ContactS DELETED",
        /// "OK", "ID NOT FOUND" or "GENERAL EXCEPTION". The res written by AddApiLog is always
        /// replaced before the method returns.
        /// </summary>
        public static bool RemoveContactById(string Id, out string res)
        {
            try
            {
                log.Debug("Remove Contact from ELS");

                // The successful single-delete log entry uses this empty string as its first
                // AddApiLog argument, where the other paths pass "SYSTEM".
                var AddApiLogEmail = "";

                var client = ElsBasics.getClient();

                // Remove all contacts
                if (Id == "DELETEALL")
                {
                    // The bulk path first finds the documents with match_all, limited to 10000,
                    // and then deletes each one with its own request. Documents beyond the first
                    // 10000 are not touched in one call.
                    var response = client.Search<ContactEntry>(s => s
                       .Index(ElsBasics.ConfigAliasR)
                        .From(0)
                        .Size(10000)
                        .Query(q => q
                         .MatchAll()));
                    var ContactList = response.Documents.ToList();
                    foreach (var entry in ContactList)
                    {
                        // Passing the document itself lets NEST take the id to delete from the
                        // entry.
                        client.Delete<ContactEntry>(entry, d => d
                       .Index(ElsBasics.ConfigAliasW));
                    }

                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", true, "DELETE ALL ContactS", Id, out res);
                    res = "ALL ContactS DELETED";

                    // Blocks the calling thread for DeleteRefreshWaitMs before returning true. The
                    // single delete below does the same.
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }

                // Remove by ID
                var delRes = client.Delete<ContactEntry>(Id, d => d
                       .Index(ElsBasics.ConfigAliasW));

                // Found is false when no document with this id existed, and that case is reported
                // as "ID NOT FOUND" with a false log entry.
                if (delRes.Found)
                {
                    ApiLogElsFunctions.AddApiLog(AddApiLogEmail, "DELETE", "SYSTEM", true, "DELETE OK", Id, out res);
                    res = "OK";

                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }
                else
                {
                    log.Info("Contact not found for deletion!");
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "Contact not found", Id, out res);
                    res = "ID NOT FOUND";
                    return false;
                }
            }
            catch (Exception err)
            {
                log.Error("Delete query error: " + err.Message);
                ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "EXCEPTION: " + err.Message, Id, out res);
                res = "GENERAL EXCEPTION";
                return false;
            }
        }

        /// <summary>
        /// Convenience wrapper that drops the status text. An Id of "DELETEALL" still wipes every
        /// contact.
        /// </summary>
        public static bool RemoveContact(string Id)
        {
            string res;
            return RemoveContactById(Id, out res);
        }

        /// <summary>
        /// Validates and normalises the new contact, sets a fresh approval token, rejects an id
        /// that is already taken or an email held by a contact with State above 0, and then indexes
        /// the entry. On success it returns the same object it was given, now changed, with res
        /// "OK".
        /// </summary>
        public static ContactEntry AddContact(ContactEntry Contact, out string res)
        {
            try
            {
                // A missing id is replaced by a new GUID in hyphenated "D" form, for example
                // 8-4-4-4-12 hex digits.
                if (string.IsNullOrEmpty(Contact.Id))
                {
                    Contact.Id = Guid.NewGuid().ToString("D");
                }
                else
                {
                    // The pattern is not anchored, so any id containing at least one lowercase
                    // letter or digit passes. "A-1" is accepted, while "ABC" and "---" are
                    // rejected.
                    Regex rgx = new Regex("[0-9a-z]");
                    if (!rgx.IsMatch(Contact.Id))
                    {
                        log.Error("Id invalid format!");
                        res = "INVALID Contact PARAMETER - WRONG FORMAT";
                        return null;
                    }
                }

                // Check properties ok
                if (string.IsNullOrEmpty(Contact.FirstName) || string.IsNullOrEmpty(Contact.LastName) || string.IsNullOrEmpty(Contact.Email) ||
                    (Contact.FirstName.Length < 2) || (Contact.LastName.Length < 2) || (Contact.Email.Length < 8) || !Contact.Email.Contains("@"))
                {
                    log.Error("JSON invalid format (firstname, lastname, email length or missing @!");
                    res = "INVALID JSON PARAMETER";
                    return null;
                }

                // Convert Email probs
                Contact.Email = Contact.Email.ToLower().Trim();
                // The hash is taken after lowercasing and trimming, so QueryContactByEmail finds
                // this contact under any casing of the address.
                Contact.EmailHash = crypto.hashForElsString(Contact.Email);

                // set the two parameters

                Contact.ApprovalToken = NewApprovalToken();
                // A new contact always starts with a counter of 0 alongside its newly generated
                // token.
                Contact.ApprovalCounter = 0;

                var client = ElsBasics.getClient();

                // Check if Contact ID already exists, then stop
                ContactEntry Contactcheck = client.Get<ContactEntry>(Contact.Id, ElsBasics.ConfigAliasR).Source;
                // The id check reads through the read alias. An existing document with this id
                // stops the add before the email check runs.
                if (Contactcheck != null)
                {
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "ADD", "SYSTEM", false, "Contact ID already exists", Contact, out res);
                    res = "Contact id already exists!";
                    log.Error(res);
                    return null;
                }

                // check existing contact with email adress, only one credential/contact in the system at a time
                var ContactList = QueryContactByEmail(Contact.Email, out res);
                // QueryContactByEmail returns null when nothing matches, so a non-null list has at
                // least one entry and FirstOrDefault is not null here. Only the first of up to two
                // matches is checked. A match with State 0 or below does not block the add, and
                // the new contact is then indexed beside it.
                if ((ContactList != null) && (ContactList.FirstOrDefault().State > 0))
                {
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "ADD", "SYSTEM", false, "Contact already exists", Contact, out res);
                    res = "Contact witht this email: " + Contact.Email + " already exists!";
                    log.Error(res);
                    return null;
                }

                // Store in ELS
                var indexResponse = client.Index(Contact, i => i.Index(ElsBasics.ConfigAliasW));
                // The index response is logged and then recorded through AddApiLog with its
                // IsValid flag, before the result is checked.
                log.Debug("INFO: " + indexResponse.ToString());
                ApiLogElsFunctions.AddApiLog("SYSTEM", "ADD", "SYSTEM", indexResponse.IsValid, "ADD Contact", Contact, out res);
                if (!indexResponse.IsValid)
                {
                    // A failed index request returns null with the server error in res.
                    res = "Not OK: " + indexResponse.ServerError;
                    return null;
                }

                res = "OK";
                return Contact;
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                res = err.Message;
                return null;
            }
        }

        // Just for refreshing the ApprovalToken
        public static ContactEntry GetNewApprovalCode(string Id, out string res)
        {
            // Needs an existing contact. It replaces the token, resets ApprovalCounter to 0 and
            // re-indexes the whole document under the same id, leaving LastChange as it was.
            try
            {
                if (string.IsNullOrEmpty(Id))
                {
                    log.Error("Missing id value!");
                    res = "MISSING ID VALUE";
                    return null;
                }

                var client = ElsBasics.getClient();

                // Check if Contact ID exists, otherwise stop
                ContactEntry orig = client.Get<ContactEntry>(Id, ElsBasics.ConfigAliasR).Source;
                // A null Source means no document has this id on the read alias.
                if (orig == null)
                {
                    log.Error("Contact ID not found!");
                    res = "KEY NOT FOUND";
                    return null;
                }

                // set the two parameters

                orig.ApprovalToken = NewApprovalToken();
                orig.ApprovalCounter = 0;

                // Store in ELS
                var indexResponse = client.Index(orig, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + indexResponse.ToString());
                ApiLogElsFunctions.AddApiLog("SYSTEM", "UPDATE", "SYSTEM", indexResponse.IsValid, "Request new approval token", orig, out res);
                if (!indexResponse.IsValid)
                {
                    res = "Not OK: " + indexResponse.ServerError;
                    return null;
                }

                res = "OK";
                return orig;
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                res = err.Message;
                return null;
            }
        }

        // Update data, but keep the Approval Code, but alerts stay
        public static ContactEntry UpdateContact(string Id, ContactEntry Contact, out string res)
        {
            // Applies a partial update. A null string field in Contact keeps the stored value, an
            // empty string overwrites it, and Contact.Id is ignored in favour of the Id parameter.
            try
            {
                // res is given a value first so that every return path leaves it set.
                res = "";

                if ((Contact == null) || string.IsNullOrEmpty(Id))
                {
                    log.Error("MISSING OR INVALID PARAMETER!");
                    res = "MISSING OBJECT OR PARAMETER";
                    return null;
                }

                // make sure everyting is spelled corectly AND THE MATCH ENTRY EXISTS
                var orig = GetContact(Id);
                // Loads through GetContact, so a lookup exception also looks like a missing entry
                // here.
                if (orig == null)
                {
                    res = "ContactEntry does not exists!";
                    log.Error(res);
                    return null;
                }

                // update Contact
                if (Contact.FirstName != null) orig.FirstName = Contact.FirstName;
                // FirstName and LastName are copied without the length checks that AddContact
                // applies.
                if (Contact.LastName != null) orig.LastName = Contact.LastName;
                // As in AddContact: lowercased and trimmed, EmailHash from the normalised address
                if (Contact.Email != null)
                {
                    orig.Email = Contact.Email.ToLower().Trim();
                    orig.EmailHash = crypto.hashForElsString(orig.Email);
                }

                // -2 or lower means "leave unchanged". For example, a Type of -1 is applied, while
                // -2 keeps the stored Type. State uses the same rule below.
                if (Contact.Type > -2) orig.Type = Contact.Type;
                if (Contact.SubscriptionId != null) orig.SubscriptionId = Contact.SubscriptionId;
                if (Contact.MobilePhone != null) orig.MobilePhone = Contact.MobilePhone;
                if (Contact.FixPhoneDirect != null) orig.FixPhoneDirect = Contact.FixPhoneDirect;
                if (Contact.FixPhoneMain != null) orig.FixPhoneMain = Contact.FixPhoneMain;
                if (Contact.PostalAddress != null) orig.PostalAddress = Contact.PostalAddress;
                if (Contact.MessengerBrand != null) orig.MessengerBrand = Contact.MessengerBrand;
                if (Contact.MessengerAddress != null) orig.MessengerAddress = Contact.MessengerAddress;
                if (Contact.Remark != null) orig.Remark = Contact.Remark;
                if (Contact.State > -2) orig.State = Contact.State;

                // Every successful update stamps LastChange with local time, including an update
                // where no field changed.
                orig.LastChange = DateTime.Now;

                // Store in ELS
                var indexResponse = ElsBasics.getClient().Index(orig, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + indexResponse.ToString());
                ApiLogElsFunctions.AddApiLog("SYSTEM", "UPDATE", "SYSTEM", indexResponse.IsValid, "UPDATE Contact", orig, out res);
                if (!indexResponse.IsValid)
                {
                    res = "Not OK: " + indexResponse.ServerError;
                    return null;
                }

                // On success res holds whatever AddApiLog wrote, not a fixed "OK" as in
                // AddContact.
                return orig;
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message);
                res = err.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds a six-digit numeric token from 4 random bytes read as an unsigned int. The value
        /// modulo 899999 lies in 0..899998, and adding 100000 gives 100000..999998. For example,
        /// 1000000 % 899999 = 100001, which yields "200001".
        /// </summary>
        private static string NewApprovalToken()
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                var value = BitConverter.ToUInt32(bytes, 0) % 899999;
                return (100000 + value).ToString();
            }
        }
    }
}
