// Stand-in for the Unity engine (not the real engine): ParticleSystem with simulated particles (moved and collided in Engine's step).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Emit fills a list of particles from the transform or from a given particle. Engine's step
    /// calls Simulate to move, age, cull and collide them. Play, Stop and Pause only set flags.
    /// </summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position, velocity;
            public Color color;
            public float size, startLifetime;
            public float lifetime; // remaining
            public uint randomSeed;
        }

        readonly List<Particle> particles = new List<Particle>();
        bool playing, paused;

        public float emissionRate = 10, startSpeed = 5, startSize = 1, startLifetime = 5, time;
        public bool isPlaying => playing;

        public void Play() { playing = true; paused = false; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { playing = false; paused = true; }
        public void Clear() => particles.Clear();

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                particles.Add(new Particle { position = transform.position, velocity = transform.up * startSpeed, color = Color.white, size = startSize, startLifetime = startLifetime, lifetime = startLifetime });
        }

        public void Emit(Particle particle) => particles.Add(particle);

        // Moves and ages the particles; a particle inside a collider of another hierarchy dies and that collider's object is returned.
        internal List<GameObject> Simulate(float dt, List<Collider2D> colliders)
        {
            var hits = new List<GameObject>();
            if (paused) return hits;
            if (playing) time += dt;
            var root = transform.root;
            var alive = new List<Particle>();
            foreach (var p0 in particles)
            {
                var p = p0;
                p.position += p.velocity * dt;
                p.lifetime -= dt;
                if (p.lifetime <= 0) continue;
                var hit = colliders.Find(c => c.transform.root != root && c.Contains(p.position));
                if (hit != null) hits.Add(hit.gameObject); else alive.Add(p);
            }
            particles.Clear();
            particles.AddRange(alive);
            return hits;
        }
    }
}
