/*
 * Covers the extension helpers on the search messages: filter lookup and editing on CVSearchReq
 * and its advanced search groups, query parameters, NameValueMaps conversions, collection helpers,
 * combining index operation responses, CIServer list checks, compliance modes and logging an
 * AggregateException. GroupWith builds a one-group filter list holding a single field with one
 * value. The filter tests place such lists in the email, file and common filters to see which one
 * a lookup reads first. Most checks work on messages built in memory. The last one reads the
 * IndexGateway log back through TestRegistry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebLib.CustomGen;
using Xunit;

namespace DM2WebLib.Tests
{
    public class SearchMessageTests
    {
        private static List<CVSearchGroup> GroupWith(string field, string value)
        {
            return new List<CVSearchGroup>
            {
                new CVSearchGroup
                {
                    filter = new CVSearchFilter
                    {
                        filters = new List<FieldValue> { new FieldValue { field = field, fieldValues = new Value { values = new List<string> { value } } } }
                    }
                }
            };
        }

        [Fact]
        public void FilterLookupsTakeEmailThenFileThenCommonAndRemovalClearsAll()
        {
            var req = new CVSearchReq
            {
                advSearchGrp = new CvAdvancedSearchGroup
                {
                    emailFilter = GroupWith("owner", "email"),
                    fileFilter = GroupWith("owner", "file"),
                    commonFilter = GroupWith("owner", "common")
                }
            };

            // With the field in all three groups, the email filter wins. GetFieldValue returns the
            // stored FieldValue object itself, not a copy.
            Assert.Equal(new[] { "email" }, req.GetFilterValues("owner"));
            Assert.Same(req.advSearchGrp.emailFilter[0].filter.filters[0], req.GetFieldValue("owner"));
            // Appending goes to the same email entry that lookups read and leaves the file
            // filter's value alone. A field found in no group gives false and nothing is added.
            Assert.True(req.AppendFilterValues("owner", new List<string> { "more" }));
            Assert.Equal(new[] { "email", "more" }, req.GetFilterValues("owner"));
            Assert.Equal(new[] { "file" }, req.advSearchGrp.fileFilter.GetFilterValues("owner"));
            Assert.False(req.AppendFilterValues("size", new List<string> { "1" }));

            // Clearing the email and file entries makes the lookup fall through to the common
            // filter.
            req.advSearchGrp.emailFilter[0].filter.RemoveFilterValues("owner");
            req.advSearchGrp.fileFilter[0].filter.RemoveFilterValues("owner");
            Assert.True(req.IsFilterPresent("owner"));
            Assert.Equal(new[] { "common" }, req.GetFilterValues("owner"));

            // The request-level removal clears the field from every group, so it is no longer
            // present and lookups give an empty list rather than null.
            req.RemoveFilterValues("owner");
            Assert.False(req.IsFilterPresent("owner"));
            Assert.Empty(req.GetFilterValues("owner"));
        }

        [Fact]
        public void AddFieldToFileFilterBuildsThePath()
        {
            var req = new CVSearchReq();
            // On an empty request these calls create advSearchGrp and its file filter. Both fields
            // land in a single group, as Assert.Single shows.
            req.AddFieldToFileFilter("ext", new List<string> { "pdf", "doc" });
            req.AddFieldValueToFileFilter(new FieldValue { field = "size", fieldValues = new Value { values = new List<string> { "10" } } });

            Assert.Equal(new[] { "pdf", "doc" }, req.GetFilterValues("ext"));
            Assert.Equal(new[] { "10" }, req.GetFilterValues("size"));
            Assert.Single(req.advSearchGrp.fileFilter);

            // Clone copies the value list too, so adding to the copy leaves the original with its
            // two values.
            FieldValue copy = req.GetFieldValue("ext").Clone();
            copy.fieldValues.values.Add("txt");
            Assert.Equal(2, req.GetFieldValue("ext").fieldValues.values.Count);
        }

        [Fact]
        public void QueryParamLookupsDifferInCase()
        {
            var req = new CVSearchReq();
            req.AddQueryParam("ENABLE_NEW_COMPLIANCE_SEARCH", "true");
            // Adding the same name twice keeps one entry with the first value, so
            // EnableNewComplianceSearch still reads true.
            req.AddQueryParam("ENABLE_NEW_COMPLIANCE_SEARCH", "false");
            List<SearchParameters> queryParams = req.searchProcessingInfo.queryParams;

            Assert.Single(queryParams);
            Assert.True(req.EnableNewComplianceSearch());
            // GetQueryParam on the request matches the name exactly, while the list extensions
            // below ignore case.
            Assert.Null(req.GetQueryParam("enable_new_compliance_search"));
            Assert.True(queryParams.IsParamPresent("enable_new_compliance_search"));
            Assert.True(queryParams.GetParamBoolValue("enable_new_compliance_search", false));
            // The default passed in is returned only when the name is absent.
            Assert.True(queryParams.GetParamBoolValue("missing", true));
            Assert.False(queryParams.IsParamPresent("missing"));
        }

        [Fact]
        public void NameValueMapsConvertAndFailSoftly()
        {
            var maps = new NameValueMaps();
            maps.AddValue("count", 12);
            maps.AddValue("word", "abc");
            maps.AddValues("list", new[] { "x", "y" });

            int count;
            // Names match without regard to case, and TryGetValue converts the stored value to the
            // requested type.
            Assert.True(maps.TryGetValue("COUNT", out count));
            Assert.Equal(12, count);
            int word;
            // A failed conversion gives false and leaves 0 instead of throwing, whereas
            // GetValue<int> on the same entry throws FormatException.
            Assert.False(maps.TryGetValue("word", out word));
            Assert.Equal(0, word);
            Assert.Equal("abc", maps.GetValue<string>("Word"));
            Assert.Equal(new[] { "x", "y" }, maps.GetValues("list"));
            // A missing name gives null, not an empty list.
            Assert.Null(maps.GetValues("missing"));
            Assert.Throws<FormatException>(() => maps.GetValue<int>("word"));

            var item = new GResultItem { customProperties = maps };
            // Unlike the map's own getters, GetCustomProperty matches the name exactly.
            Assert.Equal("abc", item.GetCustomProperty("word"));
            Assert.Null(item.GetCustomProperty("Word"));
        }

        [Fact]
        public void CollectionHelpers()
        {
            // Ten items in parts of four give 4, 4, then the remaining 2.
            var parts = Enumerable.Range(1, 10).ToList().Partition(4).ToList();
            Assert.Equal(new[] { 4, 4, 2 }, parts.Select(p => p.Count));
            Assert.Equal(new[] { 9, 10 }, parts[2]);

            // The first item for each key is kept: "a" and "c" share length 1, so "c" is dropped.
            Assert.Equal(new[] { "a", "bb" }, CustomExtensionCommon.DistinctBy(new[] { "a", "bb", "c" }, s => s.Length));

            var list = new List<int> { 1 };
            // A null range is ignored instead of throwing.
            list.AddSafeRange(null);
            list.AddSafeRange(new[] { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, list);
        }

        [Fact]
        public void CombineResponseSumsAndJoins()
        {
            var responses = new ConcurrentDictionary<string, CVIndexOperationResp>();
            responses["a"] = new CVIndexOperationResp
            {
                processingInfo = new GProcessingInfo { updatedRows = 2, totalHits = 10, timeTakenSeconds = "1.5" },
                errList = new List<Error> { new Error() },
                jobIds = new List<long> { 7 }
            };
            responses["b"] = new CVIndexOperationResp
            {
                processingInfo = new GProcessingInfo { updatedRows = 3, totalHits = 5, timeTakenSeconds = "2" },
                jobIds = new List<long> { 8 }
            };
            // The null response is skipped when combining.
            responses["c"] = null;

            // Counts are added (2+3 rows, 10+5 hits). Times are parsed, summed to 1.5+2 = 3.5 and
            // written back as text. Error and job id lists are joined, and the ids are sorted
            // because dictionary enumeration order is not guaranteed.
            CVIndexOperationResp combined = responses.CombineResponse();
            Assert.Equal(5, combined.processingInfo.updatedRows);
            Assert.Equal(15, combined.processingInfo.totalHits);
            Assert.Equal(3.5, double.Parse(combined.processingInfo.timeTakenSeconds));
            Assert.Single(combined.errList);
            Assert.Equal(new long[] { 7, 8 }, combined.jobIds.OrderBy(j => j));
        }

        [Fact]
        public void ServerListChecks()
        {
            // A CI server URL with a segment after /solr/ counts as having a collection name, and
            // an empty one does not. The coordinator, whose URL has no /solr/ part, counts too.
            var solr = new CIServer { serverType = CloudServerType._SERVER_TYPE_CI, cIServerURL = "http://h:20000/solr/coll1" };
            Assert.True(new List<CIServer> { solr }.HasCollectionName());
            Assert.False(new List<CIServer> { new CIServer { cIServerURL = "http://h:20000/solr/" } }.HasCollectionName());
            var coordinator = new CIServer { serverType = CloudServerType._SERVER_TYPE_COORDINATOR, cIServerURL = "http://h:1/x", schemaVersion = 1 };
            Assert.True(new List<CIServer> { coordinator }.HasCollectionName());

            // The CI server with its schema version left unset passes alone. Adding the
            // coordinator at version 1 makes the check fail, and with both at 2 it passes.
            Assert.True(new List<CIServer> { solr }.IsV2Schema());
            Assert.False(new List<CIServer> { solr, coordinator }.IsV2Schema());
            solr.schemaVersion = 2;
            coordinator.schemaVersion = 2;
            Assert.True(new List<CIServer> { solr, coordinator }.IsV2Schema());

            // Clone returns a new object carrying the same field values.
            CIServer clone = coordinator.Clone();
            Assert.NotSame(coordinator, clone);
            Assert.Equal(coordinator.cIServerURL, clone.cIServerURL);
            Assert.Equal(2, clone.schemaVersion);
        }

        [Fact]
        public void NullComplianceModeCountsAsAnyCriteria()
        {
            // A request with no advanced group reports any-criteria mode, and IsSet treats the
            // null mode as matching any-criteria but not all-criteria.
            Assert.Equal(ComplianceSearchMode._SEARCH_ANY_CRITERIA_, new CVSearchReq().GetComplianceSearchMode());
            Assert.True(ComplianceSearchMode._NULL_MODE_.IsSet(ComplianceSearchMode._SEARCH_ANY_CRITERIA_));
            Assert.False(ComplianceSearchMode._NULL_MODE_.IsSet(ComplianceSearchMode._SEARCH_ALL_CRITERIA_));
            var req = new CVSearchReq { advSearchGrp = new CvAdvancedSearchGroup { searchMode = ComplianceSearchMode._SEARCH_ALL_CRITERIA_ } };
            Assert.Equal(ComplianceSearchMode._SEARCH_ALL_CRITERIA_, req.GetComplianceSearchMode());
        }

        [Fact]
        public void AggregateExceptionLogWritesTheErrorCode()
        {
            var ae = new AggregateException(new CustomException("E_TEST_CODE", "custom failure"), new InvalidOperationException("plain failure"));
            // Each inner exception is logged to the IndexGateway log with its error code, and
            // those without one use UNKNOWN_EXCEPTION.
            ae.Log("Tests:Aggregate");

            string log = TestRegistry.ReadLog("IndexGateway");
            Assert.Contains("AggregateException InnerException :E_TEST_CODE - [custom failure]", log);
            Assert.Contains("AggregateException InnerException :UNKNOWN_EXCEPTION - [plain failure]", log);
        }
    }
}
