// Stand-in for the platform's DM2ContentIndexingMsg message classes: search requests, index
// servers and index responses, with the members that DM2WebLib reads and writes.
using System;
using System.Collections.Generic;
using AppMsg;

namespace DM2ContentIndexingMsg
{
    public class GResultItem
    {
        public NameValueMaps customProperties;
    }

    public enum CloudServerType
    {
        _SERVER_TYPE_CI,
        _SERVER_TYPE_COORDINATOR
    }

    public class CIServer
    {
        public int backupSetType;
        public int basePort;
        public int ccn;
        public string cIServerURL;
        public int clientId;
        public string clientName;
        public int cloudID;
        public List<string> collections;
        public string context;
        public string credentials;
        public int engineID;
        public string engineName;
        public string entityGUID;
        public int entityType;
        public string hostName;
        public int indexServerClientId;
        public string internalCloudName;
        public CloudServerType serverType;
        public int type;
        public int version;
        public int schemaVersion;
    }

    [Flags]
    public enum ComplianceSearchMode
    {
        _NULL_MODE_ = 0,
        _SEARCH_ANY_CRITERIA_ = 1,
        _SEARCH_ALL_CRITERIA_ = 2
    }

    public enum IRBooleanOperator
    {
        _NULL_OR_EMPTY_BOOLEAN_OPERATOR
    }

    public class CVSearchReq
    {
        public CvAdvancedSearchGroup advSearchGrp;
        public SearchProcessingInfo searchProcessingInfo;
    }

    public class CvAdvancedSearchGroup
    {
        public ComplianceSearchMode searchMode;
        public List<CVSearchGroup> commonFilter;
        public List<CVSearchGroup> emailFilter;
        public List<CVSearchGroup> fileFilter;
    }

    public class CVSearchGroup
    {
        public CVSearchFilter filter;
        public List<CVSearchFilter> filters;
    }

    public class CVSearchFilter
    {
        public List<FieldValue> filters;
    }

    public class FieldValue
    {
        public string field;
        public bool useCaching;
        public int groupType;
        public IRBooleanOperator intraFieldOp;
        public Value fieldValues;
    }

    public class Value
    {
        public List<string> values;
    }

    public class SearchProcessingInfo
    {
        public List<SearchParameters> queryParams;
    }

    public class SearchParameters
    {
        public string param;
        public string value;
    }

    public class CVIndexOperationResp
    {
        public GProcessingInfo processingInfo;
        public List<Error> errList;
        public List<long> jobIds;
    }

    public class GProcessingInfo
    {
        public int updatedRows;
        public long totalHits;
        public string timeTakenSeconds;
    }

    public class Error
    {
    }
}
