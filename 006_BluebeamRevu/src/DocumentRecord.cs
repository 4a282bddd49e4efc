/// <summary>
/// Immutable record of one document's directory, file name, last write time, revision, category and
/// label; the constructor sets each readonly field once, and the properties only return them.
/// </summary>
internal class DocumentRecord
{
    private readonly string directory;
    private readonly string fileName;
    private readonly DateTime lastWrite;
    private readonly int revision;
    private readonly string category;
    private readonly string label;

    public string Directory => directory;

    public string FileName => fileName;

    public DateTime LastWrite => lastWrite;

    public int Revision => revision;

    public string Category => category;

    public string Label => label;


    /// <summary>
    /// Stores each argument as given, unchecked, so null strings or a negative revision pass
    /// straight through.
    /// </summary>
    public DocumentRecord(string directory, string fileName, DateTime lastWrite, int revision, string category, string label)
    {
        this.directory = directory;
        this.fileName = fileName;
        this.lastWrite = lastWrite;
        this.revision = revision;
        this.category = category;
        this.label = label;
    }
}
