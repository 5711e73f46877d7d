namespace PatternsOfLight.Definitions
{
    /// <summary>
    /// Crystal i (1 to 4) sits at angle (i - 1) x pi/2 around the centre: East to the right, then
    /// South, West and North. The values are also the columns of ActiveCrystalLayout.
    /// </summary>
    enum CrystalPosition
    {
        Center,
        East,
        South,
        West,
        North
    }
}
