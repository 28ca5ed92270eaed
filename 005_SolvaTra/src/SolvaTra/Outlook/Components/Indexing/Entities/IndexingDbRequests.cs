using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Components.Indexing.Entities
{
/// <summary>
/// Класс, описывающий IndexingDbRequests.
/// </summary>
internal sealed class IndexingDbRequests
{
    /// <summary>
    /// One write request per target table; none of the four is checked for null, so a caller may
    /// pass null for a table it has nothing to write to.
    /// </summary>
    private readonly IndexingDbRequest m_indexingMailsRequest;
    private readonly IndexingDbRequest m_indexingAttachmentsRequest;
    private readonly IndexingDbRequest m_indexingAppointmentsRequest;
    private readonly IndexingDbRequest m_indexingContactsRequest;

    /// <summary>
    /// Конструктор IndexingDbRequests.
    /// </summary>
    /// <param name="indexingMailsRequest">IndexingDbRequest записей в MAILS.</param>
    /// <param name="indexingAttachmentsRequest">IndexingDbRequest записей в ATTACHMENTS.</param>
    /// <param name="indexingAppointmentsRequest">IndexingDbRequest записей в APPOINTMENTS.</param>
    /// <param name="indexingContactsRequest">IndexingDbRequest записей в CONTACTS.</param>
    public IndexingDbRequests(IndexingDbRequest indexingMailsRequest, IndexingDbRequest indexingAttachmentsRequest, IndexingDbRequest indexingAppointmentsRequest, IndexingDbRequest indexingContactsRequest)
    {
        // The references are stored as given, so later changes to each request's IndexingInfo are
        // seen through these properties.
        m_indexingMailsRequest = indexingMailsRequest;
        m_indexingAttachmentsRequest = indexingAttachmentsRequest;
        m_indexingAppointmentsRequest = indexingAppointmentsRequest;
        m_indexingContactsRequest = indexingContactsRequest;
    }

    /// <summary>
    /// IndexingMailsRequest.
    /// </summary>
    public IndexingDbRequest IndexingMailsRequest
    {
        get { return m_indexingMailsRequest; }
    }

    /// <summary>
    /// IndexingAttachmentsRequest.
    /// </summary>
    public IndexingDbRequest IndexingAttachmentsRequest
    {
        get { return m_indexingAttachmentsRequest; }
    }

    /// <summary>
    /// IndexingAppointmentsRequest.
    /// </summary>
    public IndexingDbRequest IndexingAppointmentsRequest
    {
        get { return m_indexingAppointmentsRequest; }
    }

    /// <summary>
    /// IndexingContactsRequest.
    /// </summary>
    public IndexingDbRequest IndexingContactsRequest
    {
        get { return m_indexingContactsRequest; }
    }
}
}
