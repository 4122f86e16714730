namespace ZenviNia
{
    /// <summary>
    /// Karamba releases that the detection tells apart; unknown when none is found.
    /// </summary>
    public enum KarambaVersion { unknown, v1_0_x, v1_1_x, v1_2_x, v1_3, v2_1, v2_2 }
}
