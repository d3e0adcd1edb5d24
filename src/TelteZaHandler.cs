/*
 * Exposes every public method of TelteZaClass over HTTP. Each request is matched by name to an
 * overload, its parameters are filled from same-named query or form fields, and a fresh
 * TelteZaClass instance is invoked. The reply is plain text: the return value (tables as XML,
 * memory streams as Base64), then any ref or out values. Errors are turned into "01~" replies.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;

namespace TelteZa
{
    // The web entry the mobile app calls: TelteZa.ashx?method=<job>&<parameter name>=<value>...
    // Calls that public method of TelteZaClass and writes its answer, then each out/ref value as name=value.
    public class TelteZaHandler : IHttpHandler
    {
        /// <summary>
        /// Returning false makes ASP.NET create a new handler for every request.
        /// </summary>
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            context.Response.Write(CallMethod(context.Request));
        }

        private static string GetValue(HttpRequest loRequest, string lcName)
        {
            // A query-string value takes precedence over a form field of the same name.
            return loRequest.QueryString[lcName] ?? loRequest.Form[lcName];
        }

        private static string CallMethod(HttpRequest loRequest)
        {
            string lcMethod = GetValue(loRequest, "method");
            // Property accessors are excluded by IsSpecialName, and so are inherited members.
            MethodInfo[] loMethods = typeof(TelteZaClass).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == lcMethod && !m.IsSpecialName).ToArray();
            if (loMethods.Length == 0)
            {
                return "01~Unknown method : " + lcMethod;
            }
            // Prefers the overload whose parameter names are all supplied; if none fits, it takes
            // the first and fills the gaps.
            MethodInfo loMethod = loMethods.FirstOrDefault(m => m.GetParameters().All(p => GetValue(loRequest, p.Name) != null)) ?? loMethods[0];
            ParameterInfo[] loParams = loMethod.GetParameters();
            object[] loArgs = new object[loParams.Length];
            for (int lnI = 0; lnI < loParams.Length; lnI++)
            {
                ParameterInfo loParam = loParams[lnI];
                Type loType = loParam.ParameterType.IsByRef ? loParam.ParameterType.GetElementType() : loParam.ParameterType;
                string lcValue = GetValue(loRequest, loParam.Name);
                if (lcValue == null)
                {
                    // A missing value uses the declared default if there is one, otherwise zero
                    // for value types or null.
                    bool lbDefault = loParam.IsOptional && loParam.DefaultValue != DBNull.Value && loParam.DefaultValue != Missing.Value;
                    loArgs[lnI] = lbDefault ? loParam.DefaultValue : (loType.IsValueType ? Activator.CreateInstance(loType) : null);
                    continue;
                }
                try
                {
                    // Invariant culture means "1.5" parses the same on any server. Nullable
                    // parameters are converted to their underlying type.
                    loArgs[lnI] = Convert.ChangeType(lcValue, Nullable.GetUnderlyingType(loType) ?? loType, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    return "01~Parameter " + loParam.Name + " : value '" + lcValue + "' does not convert to " + loType.Name + " : " + ex.Message;
                }
            }
            object loResult;
            TelteZaClass loJob = loMethod.IsStatic ? null : new TelteZaClass();
            try
            {
                loResult = loMethod.Invoke(loJob, loArgs);
            }
            catch (Exception ex)
            {
                // Invoke wraps the method's own exceptions, so the inner one is unwrapped to
                // report the real message.
                Exception loEx = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                return "01~Error : " + loEx.Message;
            }
            finally
            {
                // The job's LD connection (oConn) is closed once it has answered.
                if (loJob != null) loJob.oConnDisconnnect();
            }
            System.Text.StringBuilder lcOut = new System.Text.StringBuilder(ToText(loResult));
            for (int lnI = 0; lnI < loParams.Length; lnI++)
            {
                if (loParams[lnI].ParameterType.IsByRef)
                {
                    // Each ref or out value goes on its own line as name=value, after the return
                    // value.
                    lcOut.Append(Environment.NewLine + loParams[lnI].Name + "=" + ToText(loArgs[lnI]));
                }
            }
            return lcOut.ToString();
        }

        private static string ToText(object loValue)
        {
            StringWriter loWriter = new StringWriter(CultureInfo.InvariantCulture);
            if (loValue is DataSet)
            {
                ((DataSet)loValue).WriteXml(loWriter);
                return loWriter.ToString();
            }
            if (loValue is DataTable)
            {
                DataTable loTable = (DataTable)loValue;
                // WriteXml needs a table name, so unnamed tables get "Table".
                if (string.IsNullOrEmpty(loTable.TableName)) loTable.TableName = "Table";
                loTable.WriteXml(loWriter);
                return loWriter.ToString();
            }
            if (loValue is MemoryStream)
            {
                return Convert.ToBase64String(((MemoryStream)loValue).ToArray());
            }
            return Convert.ToString(loValue, CultureInfo.InvariantCulture) ?? "";
        }
    }
}
