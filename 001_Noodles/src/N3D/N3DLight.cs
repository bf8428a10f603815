/*
 * Keeps one light's type, colours, direction, position, attenuation and falloff as public fields.
 * The constructor gives diffuse and specular the same colour and starts the light enabled; the
 * name, attenuation and falloff stay at their defaults until a caller sets the fields.
 */
namespace Noodles.N3D {
  /// <summary>
  /// A light as the renderer uses it, filled from a model's light by Renderer.SetLights.
  /// </summary>
  public class N3DLight {
    public N3DLightType m_type;
    public Color m_diffuseColor;
    public Color m_specularColor;
    public Vector3 m_direction;
    public Vector3 m_position;
    public string m_lightName;
    public float m_constantAttenuation;
    public float m_linearAttenuation;
    public float m_quadraticAttenuation;
    public float m_falloffAngle;
    public float m_falloffExponent;
    public bool m_enabled;

    public N3DLight(N3DLightType type, Color color, Vector3 direction, Vector3 position) {
      m_type = type;
      m_diffuseColor = color;
      m_specularColor = color;
      m_direction = direction;
      m_position = position;
      m_enabled = true;
    }

    public void Enable(bool enable) {
      m_enabled = enable;
    }
  }
}
