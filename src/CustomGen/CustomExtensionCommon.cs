using AppMsg;
using CvDotNetCoreStub;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;

using System.Web;

namespace DM2WebLib.CustomGen
{
    public static class CustomExtensionCommon
    {
        /// <summary>
        /// Add list of items even if list is null or empty
        /// </summary>
        /// <param name="source">Source of type Generic</param>
        /// <param name="items">List of items to be added</param>
        public static void AddSafeRange<TSource>(this List<TSource> source, IEnumerable<TSource> items)
        {
            // Count() may enumerate a lazy sequence once here and again in ToList below.
            if (items != null && items.Count() > 0)
            {
                source.AddRange(items.ToList());
            }
        }

        /// <summary>
        /// Return Distinct items by property
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="source"></param>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Keeps the first element seen for each key, in source order. The result is lazy, so
            // keySelector runs only when it is enumerated.
            var knownKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (knownKeys.Add(keySelector(element)))
                    yield return element;
            }
        }
        /// <summary>
        /// The last chunk holds the remainder. For example, 10 items with size 4 give 4, 4 and 2.
        /// Each chunk rescans from the start through Skip, so the total cost grows quadratically
        /// with the number of chunks.
        /// </summary>
        public static IEnumerable<List<T>> Partition<T>(this IList<T> source, Int32 size)
        {
            // A size of zero or below makes the bound infinite or NaN, so the loop does not behave
            // as a normal partition.
            for (int i = 0; i < Math.Ceiling(source.Count / (Double)size); i++)
                yield return new List<T>(source.Skip(size * i).Take(size));
        }

        /// <summary>
        /// Gets the searchable custom property by field name
        /// </summary>
        /// <param name="item">GResultItem item</param>
        /// <param name="field">field name</param>
        /// <returns>Value form customproperty</returns>
        public static string GetCustomProperty(this DM2ContentIndexingMsg.GResultItem item, string field)
        {
            // Field match is case-sensitive. A missing property gives null, but a null
            // customProperties or nameValues throws.
            return item.customProperties.nameValues
                .FirstOrDefault(nv => nv.name == field)?.value ?? null;
        }

        /// <summary>
        /// Gets named member from NameValue input
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="input">Name/Value map input</param>
        /// <param name="field">field to be retrieved</param>
        /// <returns>TryGetValue status and result</returns>
        public static bool TryGetValue<T>(this AppMsg.NameValueMaps input, string field, out T result)
        {
            bool status = false;
            result = default(T);

            // Names match case-insensitively and the first match wins. A conversion failure is
            // swallowed, leaving result at default and returning false.
            AppMsg.NameValueMap value = input?.nameValues?.FirstOrDefault(v => string.Equals(v.name, field, StringComparison.InvariantCultureIgnoreCase));
            if (value != null)
            {
                try
                {
                    result = value.GetValue<T>(field);
                    status = true;
                }
                catch (Exception)
                { }
            }
            return status;
        }

        /// <summary>
        /// Gets named member from NameValue input
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="input">Name/Value map input</param>
        /// <param name="field">field to be retrieved</param>
        /// <returns>Gets the searchable value for the named property</returns>
        public static T GetValue<T>(this AppMsg.NameValueMaps input, string field)
        {
            AppMsg.NameValueMap value = input?.nameValues?.FirstOrDefault(v => string.Equals(v.name, field, StringComparison.InvariantCultureIgnoreCase));
            // Unlike TryGetValue, conversion errors propagate to the caller. A missing map or
            // field gives default(T).
            return value != null ? value.GetValue<T>(field) : default(T);
        }

        /// <summary>
        /// Gets named member from NameValue input
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="input">Name/Value map input</param>
        /// <param name="field">field to be retrieved</param>
        /// <returns>Gets the searchable value for the named property</returns>
        public static T GetValue<T>(this AppMsg.NameValueMap input, string field)
        {
            T result = default(T);
            if (string.Equals(input.name, field, StringComparison.InvariantCultureIgnoreCase))
            {
                // Convert.ChangeType throws for a null value when T is a value type, and for text
                // that does not parse into T. A name mismatch returns default(T) instead of
                // throwing.
                result = (T)Convert.ChangeType(input.value, typeof(T));
            }
            return result;
        }

        /// <summary>
        /// Gets named member from NameValue input 
        /// </summary>
        /// <param name="input">Name/Value map input</param>
        /// <param name="field">field to be retrieved</param>
        /// <returns>List of values</returns>
        public static List<string> GetValues(this AppMsg.NameValueMaps input, string field)
        {
            // Returns the multi-valued list of the first case-insensitive name match, or null. The
            // single value member is not consulted.
            var result = input?.nameValues?.FirstOrDefault(nv => string.Equals(nv.name, field, StringComparison.InvariantCultureIgnoreCase))?.values ?? null;
            return result ?? null;
        }

        /// <summary>
        /// Adds named member to NameValue input 
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="input">Name/Value map input</param>
        /// <param name="field">Field to be added</param>
        /// <param name="value"></param>
        public static void AddValue<T>(this AppMsg.NameValueMaps input, string field, T value)
        {
            // Always appends, so an existing entry with the same name stays. Lookups then return
            // the older, first entry.
            input.nameValues = input.nameValues ?? new List<AppMsg.NameValueMap>();
            input.nameValues.Add(new AppMsg.NameValueMap() { name = field, value = value?.ToString() });
        }

        /// <summary>
        /// Adds named member to NameValue input 
        /// </summary>
        /// <param name="input">Name/Value map input</param>
        /// <param name="field">Field to be added</param>
        /// <param name="values"></param>
        public static void AddValues(this AppMsg.NameValueMaps input, string field, IEnumerable<string> values)
        {
            input.nameValues = input.nameValues ?? new List<AppMsg.NameValueMap>();
            input.nameValues.Add(new AppMsg.NameValueMap() { name = field, values = values?.ToList() });
        }

        /// <summary>
        /// Create a copy of the server information
        /// </summary>
        /// <param name="sourceServer">Source server</param>
        /// <returns></returns>
        public static CIServer Clone(this CIServer sourceServer)
        {
            // A shallow copy: collections, credentials and other reference members stay shared
            // with the source server.
            return new CIServer
            {
                backupSetType = sourceServer.backupSetType,
                basePort = sourceServer.basePort,
                ccn = sourceServer.ccn,
                cIServerURL = sourceServer.cIServerURL,
                clientId = sourceServer.clientId,
                clientName = sourceServer.clientName,
                cloudID = sourceServer.cloudID,
                collections = sourceServer.collections,
                context = sourceServer.context,
                credentials = sourceServer.credentials,
                engineID = sourceServer.engineID,
                engineName = sourceServer.engineName,
                entityGUID = sourceServer.entityGUID,
                entityType = sourceServer.entityType,
                hostName = sourceServer.hostName,
                indexServerClientId = sourceServer.indexServerClientId,
                internalCloudName = sourceServer.internalCloudName,
                serverType = sourceServer.serverType,
                type = sourceServer.type,
                version = sourceServer.version,
                schemaVersion = sourceServer.schemaVersion
            };
        }

        /// <summary>
        /// Checks if schema 2 is set
        /// </summary>
        /// <param name="servers">Index servers</param>
        /// <returns></returns>
        public static bool IsV2Schema(this List<CIServer> servers)
        {
            // If every server has the CI server type, the result is true whatever its
            // schemaVersion. If any server has another type, every server, CI ones included, must
            // report schemaVersion 2. An empty list gives true.
            if (!servers.All(s => s.serverType == CloudServerType._SERVER_TYPE_CI))
            {
                return servers.All(s => s.schemaVersion == 2);
            }
            return true;
        }

        /// <summary>
        /// Checks if ccollections list is available
        /// </summary>
        /// <param name="servers">Index servers</param>
        /// <returns></returns>
        public static bool HasCollectionName(this List<CIServer> servers)
        {
            bool hasCollections = false;
            if (servers.Count > 0 && !string.IsNullOrEmpty(servers[0].cIServerURL))
            {
                if (servers[0].serverType == CloudServerType._SERVER_TYPE_COORDINATOR)
                {
                    hasCollections = true; // v3 server
                }
                else
                {
                    string collnMarker = "/solr/";
                    string collectionName = null;
                    // LastIndexOf uses the current culture here.
                    int index = servers[0].cIServerURL?.LastIndexOf(collnMarker) ?? -1;
                    if (index != -1)
                    {
                        collectionName = servers[0].cIServerURL.Substring(index + collnMarker.Length);
                    }
                    hasCollections = !string.IsNullOrEmpty(collectionName);
                }
            }
            return hasCollections;
        }

        /// <summary>
        /// Print Aggregate exception details
        /// </summary>
        /// <param name="ae">Aggregation exception</param>
        /// <param name="caller">caller</param>
        public static void Log(this AggregateException ae, string caller)
        {
            // Flatten unwraps nested AggregateExceptions, so each leaf exception is logged once
            // with its own error code.
            foreach (var e in ae?.Flatten().InnerExceptions)
            {
                LogUtil.getLogger().logException(caller, e);
                if (e is CustomException)
                    LogUtil.getLogger().DebugLvl(caller, 1, $"AggregateException InnerException :{(e as CustomException).ErrorCode} - [{e.Message}]");
                else
                    LogUtil.getLogger().DebugLvl(caller, 1, $"AggregateException InnerException :UNKNOWN_EXCEPTION - [{e.Message}]");
            }
        }

        /// <summary>
        /// GetComplianceSearchMode - Returns searchMode for the Compliance Search request (ALL or ANY)
        /// </summary>
        /// <param name="req">CV Search Request</param>
        /// <returns>ComplianceSearchMode (_SEARCH_ANY_ or _SEARCH_ALL_)</returns>
        public static ComplianceSearchMode GetComplianceSearchMode(this CVSearchReq req)
        {
            // A missing request, missing group or null mode all map to "any criteria". Callers
            // therefore never receive the null mode from this method.
            var complianceSearchMode = req?.advSearchGrp?.searchMode ?? ComplianceSearchMode._NULL_MODE_;
            if (complianceSearchMode == ComplianceSearchMode._NULL_MODE_)
            {
                return ComplianceSearchMode._SEARCH_ANY_CRITERIA_;
            }
            return req.advSearchGrp.searchMode;
        }

        /// <summary>
        /// IsSet - Checks is ComplianceSearchMode is set for that Search mode
        /// </summary>
        /// <param name="searchMode">Compliance ComplianceSearchMode</param>
        /// <param name="inputMode">Targeted ComplianceSearchMode ALL or ANY</param>
        /// <returns></returns>
        public static bool IsSet(this ComplianceSearchMode searchMode, ComplianceSearchMode inputMode)
        {
            // A null mode is treated as "any criteria", the same default used by
            // GetComplianceSearchMode. The check is a bitwise AND, so it is true when any flag of
            // inputMode is set.
            if (searchMode == ComplianceSearchMode._NULL_MODE_)
            {
                searchMode = ComplianceSearchMode._SEARCH_ANY_CRITERIA_;
            }
            return (searchMode & inputMode) > 0;
        }

        /// <summary>
        /// Checks is field is present in the List of <see cref="FieldValue"/> objects
        /// </summary>
        /// <param name="fieldValues">List of <see cref="FieldValue"/> objects</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns true if field is present in the list <see cref="FieldValue"/> object</returns>
        public static bool IsFieldPresent(this List<FieldValue> fieldValues, string field)
        {
            bool fieldFound = false;
            if (fieldValues?.Count > 0)
            {
                foreach (var fv in fieldValues)
                {
                    if (fv?.field == field)
                    {
                        fieldFound = true;
                        break;
                    }
                }
            }
            return fieldFound;
        }

        /// <summary>
        /// Checks is field is present in the <see cref="CVSearchFilter"/> object
        /// </summary>
        /// <param name="searchFilter"><see cref="CVSearchFilter"/> object</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns true if field is present in the <see cref="CVSearchFilter"/> object</returns>
        public static bool IsFilterPresent(this CVSearchFilter searchFilter, string field)
        {
            bool fieldFound = false;
            if (searchFilter?.filters?.Count > 0)
            {
                fieldFound = searchFilter.filters.IsFieldPresent(field);
            }
            return fieldFound;
        }

        /// <summary>
        /// Checks is field is present in the List of <see cref="CVSearchFilter"/> objects
        /// </summary>
        /// <param name="searchFilters">List of <see cref="CVSearchFilter"/> objects</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns true if field is present in the List of <see cref="CVSearchFilter"/> objects</returns>
        public static bool IsFilterPresent(this List<CVSearchFilter> searchFilters, string field)
        {
            bool fieldFound = false;
            if (searchFilters?.Count > 0)
            {
                foreach (var filter in searchFilters)
                {
                    if (filter != null)
                    {
                        fieldFound = filter.IsFilterPresent(field);
                        if (fieldFound)
                            break;
                    }
                }
            }
            return fieldFound;
        }

        /// <summary>
        /// Checks is field is present in the List of <see cref="CVSearchGroup"/> objects
        /// </summary>
        /// <param name="searchGroups">List of <see cref="CVSearchGroup"/> objects</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns true if field is present in the List of <see cref="CVSearchGroup"/> objects</returns>
        public static bool IsFilterPresent(this List<CVSearchGroup> searchGroups, string field)
        {
            // Returns true on the first group whose single filter or any filter in its list holds
            // the field. Field names are compared case-sensitively.
            bool fieldFound = false;
            if (searchGroups?.Count > 0)
            {
                foreach (var group in searchGroups)
                {
                    // The group.filter access comes before the null check on the group below, so a
                    // null entry in the list fails here.
                    if (group.filter != null)
                    {
                        fieldFound = group.filter.IsFilterPresent(field);
                    }
                    if (!fieldFound)
                    {
                        if (group != null)
                        {
                            if (group.filters?.Count > 0)
                            {
                                fieldFound = group.filters.IsFilterPresent(field);
                            }
                        }
                    }
                    if (fieldFound)
                        break;
                }
            }
            return fieldFound;
        }

        /// <summary>
        /// Checks is field is present in the <see cref="CVSearchReq"/> object
        /// </summary>
        /// <param name="searchReq"><see cref="CVSearchReq"/> object</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns true if field is present in the <see cref="CVSearchReq"/> object</returns>
        public static bool IsFilterPresent(this CVSearchReq searchReq, string field)
        {
            // Unlike the lookups below, this check tries the common filter first, then email, then
            // file. The order only affects which lookups run, since any match returns true.
            bool fieldFound = searchReq?.advSearchGrp?.commonFilter?.IsFilterPresent(field) == true;
            if (!fieldFound)
                fieldFound = searchReq?.advSearchGrp?.emailFilter?.IsFilterPresent(field) == true;
            if (!fieldFound)
                fieldFound = searchReq?.advSearchGrp?.fileFilter?.IsFilterPresent(field) == true;

            return fieldFound;
        }

        /// <summary>
        /// Checks is param is present in the List of <see cref="SearchParameters"/> objects
        /// </summary>
        /// <param name="queryParams">List of <see cref="SearchParameters"/> objects</param>
        /// <param name="paramName">Param to check against</param>
        /// <returns>Returns true if param is present in the List of <see cref="SearchParameters"/> objects</returns>
        public static bool IsParamPresent(this List<SearchParameters> queryParams, string paramName)
        {
            int idx = -1;
            if (queryParams?.Count > 0)
            {
                // Matching is case-insensitive and a null or empty list gives false.
                idx = queryParams.FindIndex(qp => string.Compare(qp.param, paramName, true) == 0);

            }

            if (idx >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Gets the Boolean Parameter Value for a Query Parameter
        /// </summary>
        /// <param name="queryParams">List of <see cref="SearchParameters"/> objects</param>
        /// <param name="paramName">Param to check against</param>
        /// <returns>Returns the Parameter Value Boolean for the Param otherwise the default value.</returns>
        public static bool GetParamBoolValue(this List<SearchParameters> queryParams, string paramName, bool defaultValue)
        {
            bool bRet = defaultValue;
            if (queryParams?.Count > 0)
            {
                foreach (var qp in queryParams)
                {
                    if (string.Compare(qp.param, paramName, true) == 0)
                    {
                        // Only the first case-insensitive match is used. Convert.ToBoolean treats
                        // a null value as false and throws FormatException for text other than
                        // "true" or "false".
                        bRet = Convert.ToBoolean(qp.value);
                        break;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// GetFilterValues - Gets the list of values for a particular field in the <see cref="CVSearchFilter"/> object
        /// </summary>
        /// <param name="searchFilter"><see cref="CVSearchFilter"/> object</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns the list of current values existing for that field</returns>
        public static List<string> GetFilterValues(this CVSearchFilter searchFilter, string field)
        {
            List<string> values = new List<string>();
            if (searchFilter.filters?.Count > 0)
            {
                foreach (var fv in searchFilter.filters)
                {
                    // The field match is case-sensitive, and values from every entry with that
                    // field are concatenated, duplicates included. A null searchFilter throws.
                    if (fv.field == field)
                    {
                        if (fv.fieldValues?.values?.Count > 0)
                        {
                            values.AddRange(fv.fieldValues.values.Select(v => v));
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Clones field val
        /// </summary>
        /// <param name="fv"></param>
        /// <returns></returns>
        public static FieldValue Clone(this FieldValue fv)
        {
            // The value list is copied, so appending to the clone does not change the source. Any
            // other members of the source's Value container are not carried over.
            var values = new List<string>();
            if (fv.fieldValues?.values?.Count > 0)
            {
                values = fv.fieldValues.values.ToList();
            }
            return new FieldValue
            {
                field = fv.field,
                useCaching = fv.useCaching,
                groupType = fv.groupType,
                intraFieldOp = fv.intraFieldOp,
                fieldValues = new Value
                {
                    values = values
                }
            };
        }
        /// <summary>
        /// GetFilterValues - Gets the list of values for a particular field in the List of <see cref="CVSearchFilter"/> objects
        /// </summary>
        /// <param name="searchFilters">List of <see cref="CVSearchFilter"/> objects</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns the list of current values existing for that field</returns>
        public static List<string> GetFilterValues(this List<CVSearchFilter> searchFilters, string field)
        {
            List<string> values = new List<string>();
            if (searchFilters?.Count > 0)
            {
                // A null filter in the list throws inside GetFilterValues.
                searchFilters.ForEach(filter =>
                {
                    var fVal = filter.GetFilterValues(field);
                    if (fVal?.Count > 0)
                    {
                        values.AddRange(fVal);
                    }
                });
            }
            return values;
        }

        /// <summary>
        /// GetFilterValues - Gets the list of values for a particular field in the List of <see cref="CVSearchGroup"/> objects
        /// </summary>
        /// <param name="searchGroups">List of <see cref="CVSearchGroup"/> objects</param>
        /// <param name="field">Field to check against</param>
        /// <returns>Returns the list of current values existing for that field</returns>
        public static List<string> GetFilterValues(this List<CVSearchGroup> searchGroups, string field)
        {
            // Collects from every group. Within one group, the filter list is read only when the
            // group's single filter yields nothing, so a group never contributes values from both.
            List<string> values = new List<string>();

            foreach (var filterGroup in searchGroups)
            {
                List<string> fVal = null;
                if (filterGroup.filter != null)
                {
                    fVal = filterGroup.filter.GetFilterValues(field);
                }
                if (fVal == null || fVal.Count == 0)
                {
                    if (filterGroup.filters?.Count > 0)
                    {
                        fVal = filterGroup.filters.GetFilterValues(field);
                    }
                }
                if (fVal?.Count > 0)
                {
                    values.AddRange(fVal);
                }
            }

            return values;
        }

        /// <summary>
        /// GetFilterValues - Gets the list of values for a particular field in the <see cref="CVSearchReq"/> object
        /// </summary>
        /// <param name="searchRequest"><see cref="CVSearchReq"/> object</param>
        /// <param name="fieldName">Field to check against</param>
        /// <returns>Returns the list of current values existing for that field</returns>
        public static List<string> GetFilterValues(this CVSearchReq searchRequest, string fieldName)
        {
            // The sources are tried in order: email filter, then file filter, then common filter.
            // The first one with any values wins and the rest are not read. If none is present,
            // the result is null rather than an empty list.
            var fieldValues = searchRequest?.advSearchGrp?.emailFilter?.GetFilterValues(fieldName);
            if (fieldValues == null || fieldValues.Count == 0)
            {
                fieldValues = searchRequest?.advSearchGrp?.fileFilter?.GetFilterValues(fieldName);
                if (fieldValues == null || fieldValues.Count == 0)
                {
                    fieldValues = searchRequest?.advSearchGrp?.commonFilter?.GetFilterValues(fieldName);
                }
            }
            return fieldValues;
        }

        /// <summary>
        /// AppendFilterValues - Appends new filter values for a particular field in the <see cref="CVSearchFilter"/> object
        /// </summary>
        /// <param name="searchfilter"><see cref="CVSearchFilter"/> object</param>
        /// <param name="field">Field to check against</param>
        /// <param name="values">List of new filter values to append for the fieldName</param>
        public static bool AppendFilterValues(this CVSearchFilter searchfilter, string field, List<string> values)
        {
            // Only an existing FieldValue with this exact, case-sensitive field name is extended.
            // Missing value containers are created on demand. With a null values argument,
            // AddRange throws ArgumentNullException.
            bool bRet = false;
            if (searchfilter?.filters?.Count > 0)
            {
                var fv = searchfilter.filters.Find(f => f.field == field);
                if (fv != null)
                {
                    fv.fieldValues = fv.fieldValues ?? new Value();
                    fv.fieldValues.values = fv.fieldValues.values ?? new List<string>();
                    fv.fieldValues.values.AddRange(values);
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// AppendFilterValues - Appends new filter values for a particular field in the List of <see cref="CVSearchFilter"/> objects
        /// </summary>
        /// <param name="searchfilters">List of <see cref="CVSearchFilter"/> objects</param>
        /// <param name="field">Field to check against</param>
        /// <param name="values">List of new filter values to append for the fieldName</param>
        public static bool AppendFilterValues(this List<CVSearchFilter> searchfilters, string field, List<string> values)
        {
            // Stops after the first filter that already has the field. If none has it, nothing is
            // added and the result is false. A new field is never created here.
            bool bRet = false;
            foreach (var fv in searchfilters)
            {
                bRet = fv.AppendFilterValues(field, values);
                if (bRet)
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// AppendFilterValues - Appends new filter values for a particular field in the List of <see cref="CVSearchGroup"/> objects
        /// </summary>
        /// <param name="searchGroups">List of <see cref="CVSearchGroup"/> objects</param>
        /// <param name="field">Field to check against</param>
        /// <param name="values">List of new filter values to append for the fieldName</param>
        public static bool AppendFilterValues(this List<CVSearchGroup> searchGroups, string field, List<string> values)
        {
            // Stops at the first group whose single filter or filter list holds the field. Within
            // a group, the single filter is tried before the filter list.
            bool bRet = false;
            foreach (var filterGroup in searchGroups)
            {
                if (filterGroup.filter != null)
                {
                    bRet = filterGroup.filter.AppendFilterValues(field, values);
                }
                if (!bRet)
                {
                    if (filterGroup.filters?.Count > 0)
                    {
                        bRet = filterGroup.filters.AppendFilterValues(field, values);
                    }
                }
                if (bRet)
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// AppendFilterValues - Appends new filter values for a particular field in the <see cref="CVSearchReq"/> object
        /// </summary>
        /// <param name="searchRequest"><see cref="CVSearchReq"/> object</param>
        /// <param name="fieldName">Field to check against</param>
        /// <param name="values">List of new filter values to append for the fieldName</param>
        public static bool AppendFilterValues(this CVSearchReq searchRequest, string fieldName, List<string> values)
        {
            // Appends to the first match only, in the order email filter, file filter, common
            // filter. A field present in several places is extended in one place only.
            bool appended = searchRequest?.advSearchGrp?.emailFilter?.AppendFilterValues(fieldName, values) == true;
            if (!appended)
                appended = searchRequest?.advSearchGrp?.fileFilter?.AppendFilterValues(fieldName, values) == true;
            if (!appended)
                appended = searchRequest?.advSearchGrp?.commonFilter?.AppendFilterValues(fieldName, values) == true;
            return appended;
        }

        /// <summary>
        /// GetFieldValue - Gets the field value object for a particular field in the <see cref="CVSearchFilter"/> object
        /// </summary>
        /// <param name="searchfilter"><see cref="CVSearchFilter"/> object</param>
        /// <param name="fieldName">Field to check against</param>
        public static FieldValue GetFieldValue(this CVSearchFilter searchfilter, string fieldName)
        {
            return searchfilter.filters?.Find(fv => fv.field == fieldName);
        }

        /// <summary>
        /// GetFieldValue - Gets the field value object for a particular field in the List of <see cref="CVSearchFilter"/> objects
        /// </summary>
        /// <param name="searchfilters">List of <see cref="CVSearchFilter"/> objects</param>
        /// <param name="fieldName">Field to check against</param>
        public static FieldValue GetFieldValue(this List<CVSearchFilter> searchfilters, string fieldName)
        {
            FieldValue fieldValue = null;
            foreach (var fv in searchfilters)
            {
                fieldValue = fv.GetFieldValue(fieldName);
                if (fieldValue != null)
                    break;
            }
            return fieldValue;
        }

        /// <summary>
        /// GetFieldValue - Gets the field value object for a particular field in the List of <see cref="CVSearchGroup"/> objects
        /// </summary>
        /// <param name="searchgroups">List of <see cref="CVSearchGroup"/> objects</param>
        /// <param name="fieldName">Field to check against</param>
        public static FieldValue GetFieldValue(this List<CVSearchGroup> searchgroups, string fieldName)
        {
            // Within one group, the single filter is tried before the filter list. The first group
            // with a match ends the search.
            FieldValue fieldValue = null;

            foreach (var group in searchgroups)
            {
                if (group.filter != null)
                {
                    fieldValue = group.filter.GetFieldValue(fieldName);
                }
                if (fieldValue == null)
                {
                    if (group.filters?.Count > 0)
                    {
                        fieldValue = group.filters.GetFieldValue(fieldName);
                    }
                }
                if (fieldValue != null)
                    break;
            }

            return fieldValue;
        }

        /// <summary>
        /// GetFieldValue - Gets the field value object for a particular field in the <see cref="CVSearchReq"/> object
        /// </summary>
        /// <param name="searchRequest"><see cref="CVSearchReq"/> object</param>
        /// <param name="fieldName">Field to check against</param>
        public static FieldValue GetFieldValue(this CVSearchReq searchRequest, string fieldName)
        {
            // Returns the first FieldValue found in the order email, file, common. The returned
            // object is the live entry, so changing it changes the request.
            FieldValue fieldValue = null;
            fieldValue = searchRequest?.advSearchGrp?.emailFilter?.GetFieldValue(fieldName);
            if (fieldValue == null)
                fieldValue = searchRequest?.advSearchGrp?.fileFilter?.GetFieldValue(fieldName);
            if (fieldValue == null)
                fieldValue = searchRequest?.advSearchGrp?.commonFilter?.GetFieldValue(fieldName);
            return fieldValue;
        }

        /// <summary>
        /// Checks for compliance on/off flag in the query parameters
        /// </summary>
        /// <param name="searchReq"></param>
        /// <returns></returns>
        public static bool EnableNewComplianceSearch(this CVSearchReq searchReq)
        {
            // Only a value that bool.TryParse accepts ("true" or "false", any case) is honored. A
            // missing or unparsable value means false. The parameter name must match exactly,
            // since GetQueryParam compares case-sensitively.
            string value = searchReq.GetQueryParam("ENABLE_NEW_COMPLIANCE_SEARCH");
            bool bRet = false;
            if (!string.IsNullOrEmpty(value) && bool.TryParse(value, out bool bValue))
            {
                bRet = bValue;
            }
            return bRet;
        }

        /// <summary>
        /// Checks the parameters list for requested paramater and returns its value if found
        /// </summary>
        /// <param name="searchRequest">CVSearchReq</param>
        /// <param name="paramName">name of the parameter to lookup the value for</param>
        /// <returns>Returns the value for the searched parameter</returns>
        public static string GetQueryParam(this CVSearchReq searchRequest, string paramName)
        {
            string value = null;
            // Lookup uses ordinal, case-sensitive name matching, unlike IsParamPresent and
            // GetParamBoolValue, which ignore case. The first match wins and a missing list gives
            // null.
            int index = searchRequest?.searchProcessingInfo?.queryParams?.FindIndex((SearchParameters p) =>
            {
                return string.Equals(paramName, p.param);
            }) ?? -1;

            if (index != -1)
            {
                value = searchRequest.searchProcessingInfo.queryParams[index].value;
            }

            return value;
        }

        /// <summary>
        /// Adds list of values for a specific field and optional operator for the list as a whole 
        /// If operator is not provided the operator will be used as default
        /// </summary>
        /// <param name="searchRequest"></param>
        /// <param name="field"></param>
        /// <param name="values"></param>
        /// <param name="intraFieldOp"></param>
        public static void AddFieldToFileFilter(this CVSearchReq searchRequest, string field, List<string> values, IRBooleanOperator intraFieldOp = IRBooleanOperator._NULL_OR_EMPTY_BOOLEAN_OPERATOR)
        {
            // Creates each missing level of the request and always writes into the first file
            // filter group. Other groups are left untouched and no duplicate check is made.
            searchRequest.advSearchGrp = searchRequest.advSearchGrp ?? new CvAdvancedSearchGroup();
            searchRequest.advSearchGrp.fileFilter = searchRequest.advSearchGrp.fileFilter ?? new List<CVSearchGroup>();
            if (searchRequest.advSearchGrp.fileFilter.Count == 0)
            {
                searchRequest.advSearchGrp.fileFilter.Add(new CVSearchGroup());
            }
            searchRequest.advSearchGrp.fileFilter[0].filter = searchRequest?.advSearchGrp?.fileFilter[0].filter ?? new CVSearchFilter();
            searchRequest.advSearchGrp.fileFilter[0].filter.filters = searchRequest?.advSearchGrp?.fileFilter[0].filter.filters ?? new List<FieldValue>();
            // The caller's list is stored by reference, so later changes to it change the filter
            // too.
            searchRequest.advSearchGrp.fileFilter[0].filter.filters.Add(new FieldValue
            {
                field = field,
                fieldValues = new Value
                {
                    values = values
                },
                intraFieldOp = intraFieldOp
            });
        }

        /// <summary>
        /// Same path as AddFieldToFileFilter, but the given FieldValue object itself is stored, not
        /// a copy.
        /// </summary>
        public static void AddFieldValueToFileFilter(this CVSearchReq searchRequest, FieldValue fieldValue)
        {
            searchRequest.advSearchGrp = searchRequest.advSearchGrp ?? new CvAdvancedSearchGroup();
            searchRequest.advSearchGrp.fileFilter = searchRequest.advSearchGrp.fileFilter ?? new List<CVSearchGroup>();
            if (searchRequest.advSearchGrp.fileFilter.Count == 0)
            {
                searchRequest.advSearchGrp.fileFilter.Add(new CVSearchGroup());
            }
            searchRequest.advSearchGrp.fileFilter[0].filter = searchRequest?.advSearchGrp?.fileFilter[0].filter ?? new CVSearchFilter();
            searchRequest.advSearchGrp.fileFilter[0].filter.filters = searchRequest?.advSearchGrp?.fileFilter[0].filter.filters ?? new List<FieldValue>();
            searchRequest.advSearchGrp.fileFilter[0].filter.filters.Add(fieldValue);
        }

        /// <summary>
        /// Adds query parameter in the search request if the parameter is not present already
        /// </summary>
        /// <param name="searchRequest"></param>
        /// <param name="paramName"></param>
        /// <param name="value"></param>
        public static void AddQueryParam(this CVSearchReq searchRequest, string paramName, string value)
        {
            // An existing parameter with an empty value counts as absent, so a second entry with
            // the same name is appended. GetQueryParam then still returns the first, empty one.
            if (string.IsNullOrEmpty(searchRequest.GetQueryParam(paramName)))
            {
                searchRequest.searchProcessingInfo = searchRequest.searchProcessingInfo ?? new SearchProcessingInfo();
                searchRequest.searchProcessingInfo.queryParams = searchRequest.searchProcessingInfo.queryParams ?? new List<SearchParameters>();
                searchRequest.searchProcessingInfo.queryParams.Add(new SearchParameters { param = paramName, value = value });
            }
        }

        /// <summary>
        /// Combines responses of concurrent dictionary into one
        /// </summary>
        /// <param name="respList">list of responses of type <see cref="CVIndexOperationResp"/> </param>
        /// <returns>Combined response</returns>
        public static CVIndexOperationResp CombineResponse(this ConcurrentDictionary<string, CVIndexOperationResp> respList)
        {
            var comResp = new CVIndexOperationResp { processingInfo = new GProcessingInfo() };
            comResp.processingInfo.updatedRows = respList.Sum(kvp => kvp.Value?.processingInfo?.updatedRows) ?? 0;
            comResp.processingInfo.totalHits = respList.Sum(kvp => kvp.Value?.processingInfo?.totalHits) ?? 0;
            comResp.processingInfo.timeTakenSeconds = respList.Sum(kvp => Convert.ToDouble(kvp.Value?.processingInfo?.timeTakenSeconds)).ToString();
            comResp.errList = respList.SelectMany(kvp => kvp.Value?.errList ?? new List<Error>()).ToList();
            comResp.jobIds = respList.SelectMany(kvp => kvp.Value?.jobIds ?? new List<long>()).ToList();
            return comResp;
        }

        /// <summary>
        /// Remove all filters associated with the field
        /// </summary>
        /// <param name="searchFilter"></param>
        /// <param name="field"></param>
        public static void RemoveFilterValues(this CVSearchFilter searchFilter, string field)
        {
            // Removes every entry with this exact field name, not just the first.
            searchFilter?.filters?.RemoveAll(f => f.field == field);
        }

        /// <summary>
        /// Remove all filters associated with the field
        /// </summary>
        /// <param name="searchFilters"></param>
        /// <param name="field"></param>
        public static void RemoveFilterValues(this List<CVSearchFilter> searchFilters, string field)
        {
            searchFilters?.ForEach(filter => filter.RemoveFilterValues(field));
        }

        /// <summary>
        /// Remove all filters associated with the field
        /// </summary>
        /// <param name="searchGroup"></param>
        /// <param name="field"></param>
        public static void RemoveFilterValues(this CVSearchGroup searchGroup, string field)
        {
            searchGroup?.filters?.ForEach(filter => filter.RemoveFilterValues(field));
            searchGroup.filter.RemoveFilterValues(field);
        }

        /// <summary>
        /// Remove all filters associated with the field
        /// </summary>
        /// <param name="searchGroups"></param>
        /// <param name="field"></param>
        public static void RemoveFilterValues(this List<CVSearchGroup> searchGroups, string field)
        {
            searchGroups?.ForEach(group => group.RemoveFilterValues(field));
        }

        /// <summary>
        /// Remove all filters associated with the field
        /// </summary>
        /// <param name="searchRequest"></param>
        /// <param name="fieldName"></param>
        public static void RemoveFilterValues(this CVSearchReq searchRequest, string fieldName)
        {
            // Removes the field from all three filter areas, unlike the lookups, which stop at the
            // first match.
            searchRequest?.advSearchGrp?.emailFilter?.RemoveFilterValues(fieldName);
            searchRequest?.advSearchGrp?.fileFilter?.RemoveFilterValues(fieldName);
            searchRequest?.advSearchGrp?.commonFilter?.RemoveFilterValues(fieldName);
        }
    }
}
