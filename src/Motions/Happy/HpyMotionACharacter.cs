/*
 * Animates one character of an HpyMotionA row. Start takes the character's laid-out position as
 * the target and asks the HpyPositionTable for a slot along the character's direction. It then
 * parks the hidden mesh at a point 1.2 times further out along that axis and tweens it to the slot
 * after a delay of id steps. The mesh becomes visible when that tween begins, and when it ends a
 * second tween returns the mesh to the target. Dispose cancels the mesh's tweens and drops
 * references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionACharacter
    {
        /// <summary>
        /// Multiplied by times.delay in Start: id 3 with a 0.1 s step waits 0.3 s.
        /// </summary>
        private int _id; // 0スタートの連番
        private int _total;
        private HpyMotionDir _dir;
        private SDFTextMesh _mesh;
        private Happy _hpy;
        private Vector3 _posTg;
        private HpyPositionTable _table;

        public HpyMotionACharacter(int id, int total, int lineId, SDFTextMesh mesh, HpyMotionDir dir, Happy hpy, HpyMotionA sub, HpyPositionTable table)
        {
            _id = id;
            _total = total;
            _mesh = mesh;
            _dir = dir;
            _hpy = hpy;
            _table = table;
        }

        public void Dispose()
        {
            if (_mesh != null) {
                LeanTween.cancel(_mesh.gameObject);
                _mesh = null;
            }
            _hpy = null;
            _table = null;
        }
        
        public void Start()
        {
            _posTg = _mesh.transform.localPosition;
            var pos = _GetStartPos();
            var times = new HpyMotionTime(_hpy.WordTime() * 0.15f, 0.6f, _total);
            _mesh.transform.localPosition = pos[1];
            // Hidden until the delayed tween begins, so it does not show at the parked position
            // during the delay.
            _mesh.gameObject.SetActive(false);

            LeanTween
                .moveLocal(
                    _mesh.gameObject,
                    pos[0],
                    times.anm
                )
                .setEase(LeanTweenType.easeInOutExpo)
                .setDelay(_id * times.delay)
                .setOnStart(_OnStart1)
                .setOnComplete(_OnComplete1);
        }

        private void _OnStart1()
        {
            _mesh.gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs after the first tween and brings the character back to its laid-out spot over 0.25
        /// WordTime, after 0.08 WordTime.
        /// </summary>
        private void _OnComplete1()
        {
            LeanTween
                .moveLocal(
                    _mesh.gameObject,
                    _posTg,
                    _hpy.WordTime() * 0.25f
                )
                .setEase(LeanTweenType.easeInOutExpo)
                .setDelay(_hpy.WordTime() * 0.08f);
        }

        private List<Vector3> _GetStartPos()
        {
            // The slot search runs on the point given by TransformPoint; at 865 the result is
            // brought back with InverseTransformPoint.
            Vector3 p = _mesh.transform.TransformPoint(_posTg);
            Vector2 p2 = new Vector2(p.x, p.y);
            // Requested area: one glyph height wide and four glyph heights tall.
            Vector2 s = new Vector2(_mesh.Bounds.size.y, _mesh.Bounds.size.y * 4f);
            HpyPositionTableBlock b;
            Vector3 p3 = p;
            // TOP and BOTTOM make the same call, keeping x and taking y from the block; RIGHT and
            // the default keep y and take x.
            switch (_dir) {
                case HpyMotionDir.TOP: {
                    b = _table.UsePositionFixX(p.x, p2, s);
                    p3.y = b.ToV3().y;
                    break;
                }
                case HpyMotionDir.RIGHT: {
                    b = _table.UsePositionFixY(p.y, p2, s);
                    p3.x = b.ToV3().x;
                    break;
                }
                case HpyMotionDir.BOTTOM: {
                    b = _table.UsePositionFixX(p.x, p2, s);
                    p3.y = b.ToV3().y;
                    break;
                }
                default: {
                    b = _table.UsePositionFixY(p.y, p2, s);
                    p3.x = b.ToV3().x;
                    break;
                }
            }

            float rate = 1.2f;
            var result = new List<Vector3>();
            // isUse on the block is set back to false straight after its position is read.
            b.isUse = false;
            Vector3 p4 = _mesh.transform.InverseTransformPoint(p3);
            // Element 0 is the slot, the first tween's target. Element 1 is the parked start
            // point, scaled 1.2 along the motion axis: y = 50 gives y = 60 for TOP or BOTTOM.
            result.Add(new Vector3(p4.x, p4.y));
            if (_dir == HpyMotionDir.TOP || _dir == HpyMotionDir.BOTTOM) {
                result.Add(new Vector3(p4.x, p4.y * rate));
            } else {
                result.Add(new Vector3(p4.x * rate, p4.y));
            }

            return result;
        }
    }
}
