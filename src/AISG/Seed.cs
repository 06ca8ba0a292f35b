/*
 * Seed holds a fixed-size char array. Seeds keeps an ordered list of Seed objects, filled either
 * with blank seeds of a given size or with seeds copied from byte arrays.
 */
using System;
using System.Collections.Generic;

namespace Swap_Configuration.AISG {
    public class Seed {
        private char[] _seed;

        public char[] seed {
            get { return _seed; }
            set { _seed = value; }
        }
        public Seed(int size) {
            _seed = new char[size];
        }
    }

   internal class Seeds {
        public IList<Seed> seeds;

        /// <summary>
        /// Gives dst the same Seed objects as src, not copies of them, so a change to a seed shows
        /// in both lists; a null dst is created first.
        /// </summary>
        public static void Copy(Seeds src, ref Seeds dst) {
            if (dst == null) {
                dst = new Seeds();
            }
            dst.seeds.Clear();
            foreach (var seed in src.seeds) {
                dst.seeds.Add(seed);
            }
        }
        public Seeds() {
            seeds = new List<Seed>();
        }
        public Seed AddItem(int size) {
            Seed new_seed = new Seed(size);
            seeds.Add(new_seed);
            return new_seed;
        }
        public void AddItem(byte[] new_seed) {
            Seed seed = new Seed(new_seed.Length);
            // Array.Copy widens each byte into a char of the same numeric value.
            Array.Copy(new_seed, seed.seed, new_seed.Length);
            seeds.Add(seed);
        }
    }
}
