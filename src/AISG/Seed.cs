using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Swap_Configuration.AISG {
    public class Seed {
        private char[] _seed;

        public char[] seed {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _seed; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _seed = value; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Seed(int size) {
            // The buffer length is fixed here, and every element starts as '\0'.
            _seed = new char[size];
        }
    }

   internal class Seeds {
        public IList<Seed> seeds;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Copy(Seeds src, ref Seeds dst) {
            if (dst == null) {
                dst = new Seeds();
            }
            dst.seeds.Clear();
            foreach (var seed in src.seeds) {
                dst.seeds.Add(seed);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Seeds() {
            seeds = new List<Seed>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Seed AddItem(int size) {
            Seed new_seed = new Seed(size);
            seeds.Add(new_seed);
            return new_seed;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddItem(byte[] new_seed) {
            Seed seed = new Seed(new_seed.Length);
            Array.Copy(new_seed, seed.seed, new_seed.Length);
            seeds.Add(seed);
        }
    }
}
