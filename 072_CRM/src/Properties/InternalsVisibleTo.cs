using System.Runtime.CompilerServices;

// The tests reach the FetchXML builder, CrmUtility and CRMServerSession, which are internal.
[assembly: InternalsVisibleTo("CRM.Tests")]
