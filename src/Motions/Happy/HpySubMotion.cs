/*
 * Holds the shared base for the Happy sub-motions plus static helpers for text sizing, randomness
 * and screen layout. HpySubMotion keeps the parent Happy object and an optional container under
 * it. Subclasses create the container with _CreateContainer, place lyric text in it with the
 * CreateText helpers, and free it through Dispose. HpyUtil works in a virtual screen 1080 units
 * tall. HpyPositionTable lays a grid of candidate positions over that screen, and callers pick
 * available blocks from it by distance, column or row. HpyMotionTime splits a total duration into
 * animation time and a per-character delay.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using LyricSpeaker.Text;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Happy
{
    /// <summary>
    /// Its StartAnimation, OnWordStart, OnWordEnd and Update do nothing by default. Subclasses
    /// override what they need and call base.Dispose after releasing their own objects.
    /// </summary>
    public class HpySubMotion : IDisposable
    {
        protected Happy _parent;
        protected LyricEventArgs _ev;
        /// <summary>
        /// Set by subclass constructors; also used in the names of objects made by
        /// _CreateGameObject.
        /// </summary>
        protected HpyMotionType _typp;
        protected GameObject _container;
        protected int _num;

        public HpyMotionType type
        {
            get { return _typp; }
        }

        public int num
        {
            get { return _num; }
        }

        public HpySubMotion(Happy parent)
        {
            _parent = parent;
        }

        public virtual void Dispose()
        {
            _DisposeContainer();
            _parent = null;
            _ev = null;
        }

        public virtual void StartAnimation(LyricEventArgs ev)
        {
            
        }

        public virtual void OnWordStart(LyricEventArgs ev)
        {

        }

        public virtual void OnWordEnd(LyricEventArgs ev)
        {

        }

        /// <summary>
        /// Places the container at a screen corner in the parent's space. Example: on a 1920 by
        /// 1080 virtual screen, TOP_LEFT gives (-960, 540). Any origin other than the four corners,
        /// edges included, gives the centre.
        /// </summary>
        protected GameObject _CreateContainer(HpyOrigin origin = HpyOrigin.CENTER)
        {
            _container = new GameObject();
            _container.layer = _parent.ID;
            _container.transform.SetParent(_parent.transform);
            _container.AddComponent<HpyAutoDispose>();

            var screenSize = HpyUtil.ScreenSize();

            var pos = new Vector3();

            switch(origin)
            {
                case HpyOrigin.TOP_LEFT:
                    pos.x = -screenSize.x * 0.5f; 
                    pos.y = screenSize.y * 0.5f;
                    break;
                case HpyOrigin.TOP_RIGHT:
                    pos.x = screenSize.x * 0.5f; 
                    pos.y = screenSize.y * 0.5f;
                    break;
                case HpyOrigin.BOTTOM_LEFT:
                    pos.x = -screenSize.x * 0.5f; 
                    pos.y = -screenSize.y * 0.5f;
                    break;
                case HpyOrigin.BOTTOM_RIGHT:
                    pos.x = screenSize.x * 0.5f; 
                    pos.y = -screenSize.y * 0.5f;
                    break;
                default:
                    pos.x = 0; 
                    pos.y = 0;
                    break;
            }

            _container.transform.localPosition = pos;
            
            return _container;
        }

        protected void _DisposeContainer()
        {
            if(_container != null)
            {
                GameObject.Destroy(_container);
                _container = null;
            }
        }

        /// <summary>
        /// The text is parented to _container, so _CreateContainer must have run first.
        /// </summary>
        public LyricTextMesh CreateText(LyricEventArgs ev, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft, float size = 100f)
        {
            var data = LyricTextMesh.Create(ev.Element, _parent.atlas, size, origin, _parent.tracking);
            
            data.gameObject.layer = _parent.ID;
            data.transform.SetParent(_container.transform);

            return data;
        }

        /// <summary>
        /// Builds a throwaway mesh at size 100 only to measure it. It then rebuilds at the size
        /// GetFontSizeFromMeshWidth returns for the target width.
        /// </summary>
        public LyricTextMesh CreateTextFromWidth(LyricEventArgs ev, float width = 100, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft)
        {
            var temp = LyricTextMesh.Create(ev.Element, _parent.atlas, 100f, origin, _parent.tracking);
            var size = HpyUtil.GetFontSizeFromMeshWidth(temp, width);
            
            GameObject.Destroy(temp.gameObject);
            
            var data = LyricTextMesh.Create(ev.Element, _parent.atlas, size, origin, _parent.tracking);

            data.gameObject.layer = _parent.ID;
            data.transform.SetParent(_container.transform);

            return data;
        }

        /// <summary>
        /// Sizes the text so the word at index, not the whole line, fills width. It then hides
        /// every other word with alpha 0 and moves the chosen word to the text's local origin.
        /// Reads _ev, so that field must already be set.
        /// </summary>
        public LyricTextMesh CreateTextFromIndex(int index, float width = 100f, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft)
        {
            var temp = LyricTextMesh.Create(_ev.Element, _parent.atlas, 100f, origin, _parent.tracking);
            var size = HpyUtil.GetFontSizeFromMeshWidth(temp[index], width);
            
            GameObject.Destroy(temp.gameObject);
            
            var data = LyricTextMesh.Create(_ev.Element, _parent.atlas, size, origin, _parent.tracking);

            data.gameObject.layer = _parent.ID;
            data.transform.SetParent(_container.transform);

            for(var i = 0;i < data.ChildCount;i++)
            {
                if(i != index)
                    data[i].Alpha = 0;
                else
                    data[i].transform.localPosition = Vector3.zero;
            }

            return data;
        }

        public virtual void Update()
        {
            
        }

        /// <summary>
        /// Unlike _CreateContainer, this takes the layer from the caller, and a null parent puts
        /// the object directly under the Happy parent.
        /// </summary>
        protected GameObject _CreateGameObject(int layer, GameObject parent = null)
        {
            var go = new GameObject("go" + _typp.ToString());
            go.layer = layer;
            go.transform.SetParent(parent == null ? _parent.transform : parent.transform);
            go.AddComponent<HpyAutoDispose>();

            return go;
        }
    }

    public class HpyUtil
    {
        /// <summary>
        /// False for empty text or text made only of whitespace.
        /// </summary>
        public static bool IsLyric(string text)
        {
            if (string.IsNullOrEmpty(text.Trim()) || text == " ")
                return false;
            return true;
        }

        public static SDFTextMesh SDFText(string text, SDFFontSubsetAtlas atlas, float size = 100f, GameObject parent = null, float tracking = 100f)
        {
            var data = SDFTextMesh.Build(atlas);

            data.Tracking = tracking;
            data.name = text;

            if(parent != null)
            {
                data.gameObject.layer = parent.layer;
                data.transform.SetParent(parent.transform);
            }

            data.Text = text;
            data.Color = Color.black;
            data.Size = size;
            data.BuildMesh();
            
            return data;
        }

        /// <summary>
        /// Measures at size 100 and scales the size by the width ratio. Example: a MaxWidth of 500
        /// at size 100 with a target of 1000 gives a ratio of 2, so the final size is 200.
        /// </summary>
        public static SDFTextMesh SDFTextFromWidth(string text, SDFFontSubsetAtlas atlas, float width = 1000f, GameObject parent = null, float tracking = 100f)
        {
            var temp = SDFTextMesh.Build(atlas);
            
            temp.Tracking = tracking;
            temp.Text = text;
            temp.Size = 100;
            temp.BuildMesh();

            var ratio = width / temp.MaxWidth;
            
            GameObject.Destroy(temp.gameObject);
            
            var data = SDFTextMesh.Build(atlas);
            
            data.Tracking = tracking;
            data.Text = text;
            data.name = text;

            if(parent != null)
            {
                data.gameObject.layer = parent.layer;
                data.transform.SetParent(parent.transform);
            }

            data.Size = 100 * ratio;
            data.BuildMesh();

            return data;
        }

        /// <summary>
        /// Fisher–Yates on a copy, so the input array is left unchanged. Each pass swaps a random
        /// element from the first last slots into slot last-1, then shrinks the range.
        /// </summary>
        public static T[] Shuffle<T>(T[] array)
        {
            var len = array.Length;
            var ary = new T[len];
            System.Array.Copy(array, ary, len);

            var random = new System.Random();

            for (var last = len; 1 < last; last--)
            {
                var target        = random.Next(last);
                var temp          = ary[target];
                ary[target]       = ary[last - 1];
                ary[last - 1]     = temp;
            }

            return ary;
        }

        /// <summary>
        /// Example: num 4 gives 0, 1, 2 and 3 in random order.
        /// </summary>
        public static int[] RandomIDList(int num)
        {
            var tempAry = new int[num];
            var i = 0;
            
            for(i = 0;i < num;i++)
            {
                tempAry[i] = i; 
            }
            
            return Shuffle(tempAry);
        }

        /// <summary>
        /// The height is fixed at 1080 and the width follows the real screen's aspect ratio.
        /// Example: a 2560 by 1440 screen gives 1080 / 1440 * 2560 = 1920.
        /// </summary>
        public static Vector2 ScreenSize()
        {
            return new Vector2(1080f / LyricSpeaker.Graphics.Screen.height * LyricSpeaker.Graphics.Screen.width, 1080f);
        }

        public static int WordNum(LyricTextMesh mesh)
        {
            return mesh.Element.Children.Length;
        }

        public static int CharaNum(LyricTextMesh mesh)
        {
            return mesh.Element.Children.Sum(e => e.Children.Length);
        }

        public static Rect WordSize(LyricTextMesh mesh, int index)
        {
            var wordMesh = mesh[index];
            
            if(wordMesh != null)
                return new Rect(0, 0, wordMesh.Width, wordMesh.Height);
            else
                return new Rect();
        }

        public static void SetColor(LyricTextMesh mesh, Color color)
        {
            foreach(LyricTextMeshElement word in mesh)
            {
                word.Color = color;

                foreach(LyricTextMeshElement chara in word)
                {
                    chara.Color = color;
                }
            }
        }

        /// <summary>
        /// For min 0, this floors Random.value times (max - min + 1), plus min, which spreads
        /// results over the integers from min up to max.
        /// </summary>
        public static int Rand(int min, int max)
        {
            if (min < 0) min = min - 1;

            return (int)(Mathf.Floor(UnityEngine.Random.value * (max + 1 - min) + min));
        }

        /// <summary>
        /// Rand(0, p) spreads over p + 1 values, so p = 2 hits roughly one time in three.
        /// </summary>
        public static bool Hit(int p = 2)
        {
            return Rand(0, p) == 0;
        }
        
        /// <summary>
        /// An empty list gives default(T), which is null for class types; UsePosition passes that
        /// null on.
        /// </summary>
        public static T RandArr<T>(List<T> list)
        {
            if(list.Count == 0) return default(T);
            
            return list[UnityEngine.Random.Range(0, list.Count)];    
        }

        /// <summary>
        /// Example: a mesh 200 wide and 50 high resized to width 400 gets scale (2, 2, 1) and
        /// returns (400, 100, 2). A zero width gives an infinite or NaN ratio, which falls back to
        /// 1.
        /// </summary>
        public static Vector3 ResizeLyricMeshFromWidth(LyricTextMeshElement mesh, float width)
        {
            var ratio = width / mesh.Width;

            if(float.IsInfinity(ratio) || float.IsNaN(ratio))
                ratio = 1;
            
            mesh.transform.localScale = new Vector3(ratio, ratio, 1f);

            return new Vector3(width, mesh.Height * ratio, ratio);
        }

        public static Rect TextSize(LyricTextMeshElement mesh)
        {
            return new Rect(0, 0, mesh.Width * mesh.transform.localScale.x, mesh.Height * mesh.transform.localScale.y);
        }

        public static Vector3 ResizeLyricMeshFromHeight(LyricTextMeshElement mesh, float height)
        {
            var ratio = height / mesh.Height;
            
            mesh.transform.localScale = new Vector3(ratio, ratio, ratio);

            return new Vector3(mesh.Width * ratio, height, ratio);
        }
        
        /// <summary>
        /// Scales the mesh height by width / mesh.Width. Example: a mesh 400 wide and 100 high with
        /// a target width of 800 gives 200, which callers then use as the new font size.
        /// </summary>
        public static float GetFontSizeFromMeshWidth(LyricTextMeshElement mesh, float width)
        {
            return mesh.Height * (width / mesh.Width);
        }

        /// <summary>
        /// Picks at random from the directions other than ng, so there are three candidates when ng
        /// is one of the four.
        /// </summary>
        public static HpyMotionDir GetDir(HpyMotionDir ng)
        {
            var list = new List<HpyMotionDir>();
            list.Add(HpyMotionDir.TOP);
            list.Add(HpyMotionDir.BOTTOM);
            list.Add(HpyMotionDir.LEFT);
            list.Add(HpyMotionDir.RIGHT);
            
            list.RemoveAll(x => x == ng);

            return RandArr(list);
        }

        /// <summary>
        /// Clamps to resMin or resMax outside the base range, otherwise maps linearly. Example:
        /// Map(5, 0, 100, 0, 10) returns 50.
        /// </summary>
        public static float Map(float num, float resMin, float resMax, float baseMin, float baseMax)
		{
            if(num < baseMin)
                return resMin;

			if(num > baseMax)
				return resMax;

            var ratio = (resMax - resMin) / (baseMax - baseMin);

			return (num - baseMin) * ratio + resMin;
		}
    }

    class HpyMotionTime
    {
        public float total;
        public float delay;
        public float anm;
        
        /// <summary>
        /// Example: total 2, anmRate 0.5 and 5 characters give anm 1 and delay (2 - 1) / 4 = 0.25.
        /// With one character the division is by zero, and delay falls back to 0.
        /// </summary>
        public HpyMotionTime(float totalTime, float anmRate = 1f, int totalChara = 1)
        {
            total = totalTime;
            anm = total * anmRate;
            delay = (total - anm) / (totalChara - 1);

            if(float.IsInfinity(delay) || float.IsNaN(delay))
                delay = 0;
        }
    }
    
    /// <summary>
    /// A grid of candidate positions covering the virtual screen, each with an isUse flag that the
    /// selection methods check.
    /// </summary>
    class HpyPositionTable
    {
        private float _blockSize;
        private List<HpyPositionTableBlock> _blocks;

        public HpyPositionTable(float blockSize)
        {
            _blockSize = blockSize;
            _CreateTable();
        }

        /// <summary>
        /// Columns are laid out left to right from the top-left corner, rows downward. Example:
        /// block size 100 on a 1920 by 1080 screen gives 20 columns by 11 rows, 220 blocks, the
        /// first at (-960, 540).
        /// </summary>
        private void _CreateTable()
        {
            _blocks = new List<HpyPositionTableBlock>();

            var screenSize = HpyUtil.ScreenSize();
            var startPos = new Vector2(-screenSize.x * 0.5f, screenSize.y * 0.5f);
            var xNum = 0;
            var yNum = 0;

            var xcount = Mathf.FloorToInt(screenSize.x / _blockSize) + 1;
            var ycount = Mathf.FloorToInt(screenSize.y / _blockSize) + 1;

            for(xNum = 0;xNum < xcount;xNum++)
            {
                yNum = 0;
                for(;yNum < ycount;yNum++)
                {
                    var block = new HpyPositionTableBlock(startPos.x + xNum * _blockSize, startPos.y - yNum * _blockSize);
                    _blocks.Add(block);
                }
            }
        }

        public int UseNum()
        {
            var count = 0;

            foreach(var block in _blocks)
            {
                if(block.isUse)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Sets isUse true on every block; only blocks with isUse true are candidates in the Use
        /// methods.
        /// </summary>
        public void Reset()
        {
            foreach (var block in _blocks)
            {
                block.isUse = true;
            }
        }

        /// <summary>
        /// Picks a random available block lying strictly within radius of center, or null when none
        /// does. The chosen block's flag is not changed here.
        /// </summary>
        public HpyPositionTableBlock UsePosition(Vector2 center, float radius)
        {
            var list = new List<HpyPositionTableBlock>();

            foreach(var block in _blocks)
            {
                if(block.isUse && Vector2.Distance(center, block.position) < radius)
                    list.Add(block);
            }

            var target = HpyUtil.RandArr(list);

            return target;
        }

        /// <summary>
        /// Finds the column whose block is nearest to (fixX, 0), then picks a random available
        /// block in it. The exact float comparison works because every block in a column was given
        /// the same computed x. If none is available, a new block outside the table is returned at
        /// fixX.
        /// </summary>
        public HpyPositionTableBlock UsePositionFixX(float fixX, Vector2 center, Vector2 range)
        {
            var start = NearBlock(new Vector2(fixX, 0));
            var list = new List<HpyPositionTableBlock>();

            foreach(var block in _blocks)
            {
                if(block.isUse && block.position.x == start.position.x)
                    list.Add(block);
            }

            if(list.Count == 0)
            {
                return new HpyPositionTableBlock(fixX, start.position.y);
            }

            var target = HpyUtil.RandArr(list);

            return target;
        }

        /// <summary>
        /// Like UsePositionFixX, but works on the row nearest to (0, fixY).
        /// </summary>
        public HpyPositionTableBlock UsePositionFixY(float fixY, Vector2 center, Vector2 range)
        {
            var start = NearBlock(new Vector2(0, fixY));
            var list = new List<HpyPositionTableBlock>();

            foreach(var block in _blocks)
            {
                if(block.isUse && block.position.y == start.position.y)
                    list.Add(block);
            }

            if(list.Count == 0)
            {
                return new HpyPositionTableBlock(start.position.x, fixY);
            }

            var target = HpyUtil.RandArr(list);

            return target;
        }

        /// <summary>
        /// Linear scan for the nearest block; on a tie the earlier block is kept, because the
        /// comparison is strict.
        /// </summary>
        public HpyPositionTableBlock NearBlock(Vector2 p)
        {
            var dis = 99999f;
            var retIdx = _blocks[0];

            foreach(var block in _blocks)
            {
                var tempDis = Vector2.Distance(p, block.position);

                if(dis > tempDis)
                {
                    retIdx = block;
                    dis = tempDis;
                }
            }

            return retIdx;
        }
    }

    class HpyPositionTableBlock
    {
        public Vector2 position;
        /// <summary>
        /// New blocks start available.
        /// </summary>
        public bool isUse = true;

        public HpyPositionTableBlock(float x = 0, float y = 0)
        {
            position = new Vector2(x, y);
        }

        public Vector3 ToV3()
        {
            return new Vector3(position.x, position.y, 0);
        }
    }
}
