namespace Noodles.N3D {
  /// <summary>
  /// Global unit of the world, in the same measure as a POD file's units. PodReader scales every
  /// position it reads by (file units / this).
  /// </summary>
  public static class N3DPODModelUnits {
    internal static float m_units = 1.0f;

    public static void SetUnits(float units) {
      m_units = units;
    }
  }
}
