namespace PatternsOfLight.Definitions
{
    /// <summary>
    /// Indexes diagramTotals and the frames of the diagram sheet.
    /// </summary>
    enum Diagram
    {
        One,
        Two,
        Three,
        Four,
        Five
    }
}
