/*
 * Gives the tests a session-keeping HTTP client for the running site and direct SQL access to its
 * two PostgreSQL databases. Each Site owns one HttpClient whose CookieContainer holds the session
 * cookie, so a Site returned by SignedIn stays signed in across its Get, Post and Text calls. Rows
 * are seeded and checked through the static Sql and Scalar helpers, which both go through Run and
 * Open with a fresh connection per call. AtOnce combines the two: it signs in n users one after
 * another, then fires one call per user in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Npgsql;

namespace Web.Tests
{
    /// <summary> The running site (scripts/site.sh) and its two databases, as the pages and the app reach them </summary>
    public class Site
    {
        /// <summary>
        /// Static, so every Site in a run shares it; a local address is used when SITE_URL is
        /// unset.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
        public readonly HttpClient Client;
        /// <summary>
        /// Per instance, so two Site objects are two separate sessions; a new Site has no cookie
        /// and acts as a signed-out visitor.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();

        public Site()
        {
            // Redirects are not followed, so a test can see the 302 status and its Location header
            // instead of the page it points to.
            Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };
        }

        /// <summary> A name no other test or run uses </summary>
        public static string Unique(string prefix)
        {
            // Eight hex digits of a GUID with no hyphens: Unique("u") gives "u" followed by 8 hex
            // characters, 9 characters in all.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary> A sysUser row with its encrypted password (as the README adds one), signed in through the app sign-in </summary>
        public static Site SignedIn(out string account, string group = null)
        {
            account = Unique("u");
            AddUser(account, "pw", group);
            Site site = new Site();
            // The response is ignored; the session comes from the cookie the handler stores in
            // this Site's container.
            site.Get("/M/MLogin.aspx?Account=" + account + "&Password=pw");
            return site;
        }

        /// <summary> The same call made at once by n users, each on his own session, as saves of the same moment </summary>
        public static string[] AtOnce(int n, Func<Site, string> call)
        {
            // The sign-ins run one by one before the parallel part, so only call itself runs
            // concurrently.
            Site[] sites = Enumerable.Range(0, n).Select(i => SignedIn(out _)).ToArray();
            // No AsOrdered, so the results are not guaranteed to come back in the order of sites;
            // callers only check them as a set.
            return sites.AsParallel().WithDegreeOfParallelism(n).Select(call).ToArray();
        }

        public static void AddUser(string account, string password, string group = null, bool onWork = true)
        {
            // @a fills ID and Acunt and, after 'Name ', the Name column, so a page can be checked
            // for "Name " + account; a null group reaches SQL as NULL through Run.
            Sql("eai", @"INSERT INTO sysUser (ID, Acunt, Password, Name, Group_ID, On_Work_Flag)
                         VALUES (@a, @a, encode(encrypt_iv(convert_to(@p, 'UTF8'), 'eAIMobileKey2014', 'eAIMobileIV-2014', 'aes-cbc/pad:pkcs'), 'base64'), 'Name ' || @a, @g, @w)",
                ("a", account), ("p", password), ("g", group), ("w", onWork));
        }

        public HttpResponseMessage Get(string path)
        {
            return Client.GetAsync(path).Result;
        }

        public HttpResponseMessage Post(string path, params (string, string)[] form)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            foreach ((string name, string value) in form)
                fields.Add(new KeyValuePair<string, string>(name, value));
            return Client.PostAsync(path, new FormUrlEncodedContent(fields)).Result;
        }

        public string Text(string path, params (string, string)[] form)
        {
            // No fields means GET, otherwise POST, so a POST with an empty form can't be sent
            // through Text.
            HttpResponseMessage response = form.Length == 0 ? Get(path) : Post(path, form);
            return response.Content.ReadAsStringAsync().Result;
        }

        public static int Sql(string db, string sql, params (string, object)[] parameters)
        {
            // Returns the affected-row count; a string holding several statements runs as one
            // command.
            return Run(db, sql, parameters, command => command.ExecuteNonQuery());
        }

        public static object Scalar(string db, string sql, params (string, object)[] parameters)
        {
            // First column of the first row, or null when there are no rows; count(*) comes back
            // as a long.
            return Run(db, sql, parameters, command => command.ExecuteScalar());
        }

        private static T Run<T>(string db, string sql, (string, object)[] parameters, Func<NpgsqlCommand, T> execute)
        {
            using NpgsqlConnection connection = Open(db);
            using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            foreach ((string name, object value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            // Connection and command are disposed when Run returns, so execute must finish its
            // work inside this call.
            return execute(command);
        }

        private static NpgsqlConnection Open(string db)
        {
            // "eai" reads EAI_DB and every other name reads ERP_DB; when the variable is unset the
            // given name is the database, so Open("erp") connects to database erp.
            string name = Environment.GetEnvironmentVariable(db == "eai" ? "EAI_DB" : "ERP_DB") ?? db;
            NpgsqlConnection connection = new NpgsqlConnection("Host=127.0.0.1;Username=eai;Password=eai;Database=" + name);
            connection.Open();
            return connection;
        }
    }
}
