/*
 * Builds a weighted random successor table and draws the next item from it, in the manner of a
 * Markov chain. Each key maps to a list of allowed successors, and repeated entries act as
 * weights. Sequences and trees add entries, and Next picks uniformly from the list. Validate
 * reports successors that have no entry of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
    /// <summary>
    /// 演出クラスの選択を行います
    /// チェイン
    /// </summary>
	public class MotionSelector<T>: IDisposable
    {
        /// <summary>
        /// Repeated entries raise a successor's chance. For example, [B, B, C] picks B two times in
        /// three.
        /// </summary>
        Dictionary<T,List<T>> chains;

        public MotionSelector()
        {
            chains = new Dictionary<T,List<T>>();
        }
        public void AddSampleSequence(params T[] types)
        {
            // An empty call throws. A single item adds nothing because it forms no pairs.
            if (types.Length < 1)
            {
                throw new Exception();
            }

            // Adds each consecutive pair. For example, (A, B, A, C) gives A→[B, C] and B→[A].
            for (var i = 1; i < types.Length; i++)
            {
                var curr = types[i - 1];
                var next = types[i];
                if (!chains.ContainsKey(curr))
                {
                    chains.Add(curr, new List<T>() { next });
                }
                else
                {
                    chains[curr].Add(next);
                }
            }

        }

        public void AddSampleTree(T current, int weight, params T[] nexts)
        {
            foreach (var type in nexts)
            {
                // Each successor is appended weight times. A weight of 0 adds nothing and leaves
                // current without an entry if it had none.
                for(var i=0;i<weight;i++){

                if (!chains.ContainsKey(current))
                {
                    chains.Add(current, new List<T>() { type });
                }
                else
                {
                    chains[current].Add(type);
                }
                }
            }
        }

        public void Dispose()
        {
            chains.Clear();
            chains = null;
        }

        public void Clear()
        {
            chains.Clear();
        }

        public T Next(T current)
        {
            // The dictionary indexer throws when current has no entry, so every reachable item
            // needs successors. Random.Range with ints excludes the upper bound, giving indices
            // from 0 to Count-1.
            var list = chains[current];
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// 次の演出を指定していない演出がないか確認する
        /// </summary>
        public bool Validate()
        {
            // Finds successors that never appear as a key; Next would throw if it reached one of
            // them.
            var keys = chains.SelectMany(kv => kv.Value).Distinct().Except(chains.Keys);

            if (keys.Count() > 0)
            {
                foreach (var key in keys)
                {
                    Debug.LogErrorFormat("{0} : no next sequecne", key);
                }
            }
            return keys.Count() == 0;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("[MotionSelector] status:");
            foreach (var kv in chains)
            {
                var next = kv.Value.Select((t) => TypeString(t)).ToArray();

                builder.AppendFormat("{0}: [{1}]\n", TypeString(kv.Key), String.Join(",", next));
            }
            return builder.ToString();
        }

        static string TypeString(T t)
        {
            // Keeps only the text after the last dot, so a type's full name prints as its short
            // name.
            return t.ToString().Split('.').LastOrDefault();
        }
    }
}
