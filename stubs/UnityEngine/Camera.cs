// Stand-in for the Unity engine (not the real engine): Camera with a plain perspective projection looking down +z.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelHeight => Screen.height;

        public static Camera main => Engine.objects.Where(g => !g.m_Dead && g.activeInHierarchy)
            .SelectMany(g => g.m_Components.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.m_Dead);

        // Rotation is ignored; z of the result is the distance along +z.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var d = position - transform.position;
            float f = Screen.height / 2f / (float)System.Math.Tan(fieldOfView * Mathf.PI / 360);
            return new Vector3(Screen.width / 2f + d.x * f / d.z, Screen.height / 2f + d.y * f / d.z, d.z);
        }
    }
}
