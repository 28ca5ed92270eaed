using System.Collections.Generic;

namespace SolvaTra.Outlook.Components.Indexing.Entities
{
/// <summary>
/// Класс, описывающий IndexingDbRequest.
/// </summary>
internal sealed class IndexingDbRequest
{
    /// <summary>
    /// Конструктор IndexingDbRequest.
    /// </summary>
    /// <param name="pstScope">PstScope.</param>
    /// <param name="itemType">Тип индексируемого объекта.</param>
    /// <param name="insertOrUpdate">Определяет, нужно ли производить UPDATE в случае, если запись уже имеется в БД.</param>
    public IndexingDbRequest(string pstScope, IndexItemType itemType, bool insertOrUpdate = false)
    {
        PstScope = pstScope;
        ItemType = itemType;
        InsertOrUpdate = insertOrUpdate;
        // Always starts with an empty map, so callers fill IndexingInfo after construction;
        // duplicate keys throw on Add per Dictionary rules.
        IndexingInfo = new Dictionary<IndexingData, IndexingMetadata>();
    }

    /// <summary>
    /// PstScope.
    /// </summary>
    public string PstScope { get; private set; }

    /// <summary>
    /// When false, an existing row is left as it is rather than updated.
    /// </summary>
    public bool InsertOrUpdate { get; private set; }

    /// <summary>
    /// Тип объекта, метаданные которого записываются в БД.
    /// </summary>
    public IndexItemType ItemType { get; private set; }

    public Dictionary<IndexingData, IndexingMetadata> IndexingInfo { get; private set; }
}
}
