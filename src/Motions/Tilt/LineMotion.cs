/*
 * Drives the vertex colors of one line-shape mesh from a single _alpha value, which Update writes
 * to the mesh every frame, so Init must run first. BG lines start almost invisible. Each time
 * their alpha reaches 0 they jump to a random place and flash again, until FadeOut sets a flag
 * that tweens them to 0 once. TYPO lines start transparent and are lit only through
 * FadeInTypoType. A positive alpha is written as a gray level with full opacity, and zero as
 * transparent black.
 */
using System;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using Random = UnityEngine.Random;
using LyricSpeaker.Graphics;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Tilt
{
    public class LineMotion : MonoBehaviour
    {
        private float _alpha = 1;
        private bool _isUpdate = true;
        private Mesh _mesh;
        private Color _color;
        private Color[] _colors;
        private LineType _type;
        private bool _isFadeOut;

        public void Init(LineType type)
        {
            // Reading MeshFilter.mesh gives this object its own mesh instance, so color writes
            // affect only this line.
            _mesh   = GetComponent<MeshFilter>().mesh;
            _colors = new Color[_mesh.vertices.Length];
            _type = type;
            if (type == LineType.BG)
            {
                InitBgType();
            }
            if(type == LineType.TYPO)
            {
                InitTypoType();
            }
        }

        private void InitBgType()
        {
            // The start value is small but not 0, so the first frame does not trigger the respawn
            // branch. The delayed tween then takes it to 0, which starts the respawn cycle.
            _alpha = 0.0001f;
            for (int i = 0; i < _mesh.vertices.Length; i++)
            {
                _colors[i] = new Color(1, 1, 1, _alpha);
            }

            LeanTween.delayedCall(gameObject, Random.Range(0.0f, 1.0f), () => 
            {
                LeanTween.value(gameObject, _alpha, 0, _alpha / 2).setOnUpdate( (float a) => 
            {
                _alpha = a;
            });
                _mesh.colors = _colors;
                // x is random across the screen width and y within 60% of the screen height, at z
                // 40. Later respawns use z 60.5.
                transform.localPosition = new Vector3(Random.Range(-Screen.width / 2, Screen.width / 2), Random.Range(-Screen.height / 2, Screen.height / 2) * 0.6f, 40);
                transform.localScale    = new Vector3(Random.Range(0.05f, 0.5f), 1, Random.Range(10f, 30f));
            });
        }

        void DesabelUpdate()
        {
            _isUpdate = false;
        }

        void Enableupdate()
        {
            _isUpdate = true;
        }

        private void InitTypoType()
        {
            _alpha = 0;
            for (int i = 0; i < _mesh.vertices.Length; i++)
            {
                _colors[i] = new Color(1, 1, 1, _alpha);
            }
            _mesh.colors = _colors;
        }

        public void FadeInTypoType(float duration, float delay)
        {
            // Two independently timed tweens are scheduled. The first rises to 1 over duration
            // after delay, and the second falls to 0 from whatever alpha holds 0.05 s after that.
            // For example, duration 0.3 and delay 0.5 give a rise at 0.5–0.8 s and a fall at
            // 0.85–1.15 s.
            LeanTween.delayedCall(gameObject, delay, ()=> 
            {
                LeanTween.value(gameObject, _alpha, 1, duration).setOnUpdate( (float a) => 
                {
                    _alpha = a;
                });
            });
            LeanTween.delayedCall(gameObject, duration + delay + 0.05f, () => 
            {
                LeanTween.value(gameObject, _alpha, 0, duration).setOnUpdate( (float a) => 
                {
                    _alpha = a;
                });
            });
        }

        public void StartFadeOutOnTypo()
        {
            _alpha = 1;
            for (int i = 0; i < _mesh.vertices.Length; i++)
            {
                _colors[i] = new Color(1, 1, 1, _alpha);
            }
            // The fade lasts _alpha/2, which is 0.5 s from 1, and the object is destroyed when it
            // ends.
            LeanTween.value(gameObject, _alpha, 0, _alpha / 2).setOnUpdate((float a) =>
            {
                _alpha = a;
            }).setOnComplete(() =>
            {
                Destroy(gameObject);
            });
        }

        private void updateVertexColors()
        {
            // Setting a tiny nonzero alpha keeps this branch from re-entering during the random
            // 0–3 s wait. After the wait, the line takes a new place and size and an alpha of
            // 0.3–1, which fades over alpha/2 seconds; for example, 0.6 fades out in 0.3 s.
            if (_alpha == 0 && _type == LineType.BG && !_isFadeOut)
            {
                _alpha = 0.00001f;
                LeanTween.delayedCall(gameObject, Random.Range(0.0f, 3.0f), () =>
                {
                    this.transform.localPosition = new Vector3(Random.Range(-Screen.width / 2, Screen.width / 2), Random.Range(-Screen.height / 2, Screen.height / 2) * 0.6f, 60.5f);
                    this.transform.localScale    = new Vector3(Random.Range(0.05f, 0.5f), 1, Random.Range(10f, 30f));
                    _alpha                       = Random.Range(0.3f, 1f);
                    LeanTween.value(gameObject, _alpha, 0, _alpha / 2).setOnUpdate((float a) =>
                    {
                        _alpha = a;
                    });
                });
                
            }

            // _isUpdate acts as a latch, so only one fade-out tween starts per FadeOut call;
            // FadeIn re-arms it.
            if (_isFadeOut && _isUpdate)
            {
                _isUpdate = false;
                LeanTween.value(gameObject, _alpha, 0, 0.3f).setOnUpdate((float a) =>
                {
                    _alpha = a;
                });
            }
            for (int i = 0; i < _colors.Length; i++)
            {
                if (_alpha > 0)
                {
                    _colors[i] = new Color(_alpha, _alpha, _alpha, 1);
                }
                else
                {
                    _colors[i] = new Color(0, 0, 0, _alpha);
                }
            }
            _mesh.colors = _colors;
        }

        public void FadeOut()
        {
            _isFadeOut = true;
        }

        public void FadeIn()
        {
            _isFadeOut = false;
            _isUpdate  = true;
        }

        void Update()
        {
            updateVertexColors();
        }
    }
}
