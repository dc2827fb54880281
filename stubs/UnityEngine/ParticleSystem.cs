// Stand-in for UnityEngine's ParticleSystem and ParticleSystemRenderer (Unity is not part of this build): module values as data; no particles.
namespace UnityEngine {
    public sealed class ParticleSystem : Component {
        // Serialized values behind the modules (a Resources prefab may set them); Unity's defaults.
        [SerializeField]
        private Vector3 _shapeScale = Vector3.one;

        [SerializeField]
        private bool _emissionEnabled = true;

        [SerializeField]
        private float _emissionRateOverTime = 10f;

        // Modules are views onto the system: assigning through a copy changes the system, as in Unity.
        public ShapeModule shape {
            get { return new ShapeModule(this); }
        }

        public EmissionModule emission {
            get { return new EmissionModule(this); }
        }

        public struct ShapeModule {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system) {
                _system = system;
            }

            public Vector3 scale {
                get { return _system._shapeScale; }
                set { _system._shapeScale = value; }
            }
        }

        public struct EmissionModule {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) {
                _system = system;
            }

            public bool enabled {
                get { return _system._emissionEnabled; }
                set { _system._emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime {
                get { return new MinMaxCurve(_system._emissionRateOverTime); }
                set { _system._emissionRateOverTime = value.constant; }
            }
        }

        // Only the constant mode is kept.
        public struct MinMaxCurve {
            public MinMaxCurve(float constant) {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) {
                return new MinMaxCurve(constant);
            }
        }
    }

    /// <summary>
    /// Empty here, unlike Unity's, which has render mode, render alignment and a particle mesh
    /// among its settings.
    /// </summary>
    public sealed class ParticleSystemRenderer : Renderer {
    }
}
