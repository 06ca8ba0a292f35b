/*
 * Lists every constant in Settings as one name=value line per field, read through reflection.
 */
using System;

namespace Swap_Configuration {
    public class CS {
        public static string GetSettings() {
            var txt = string.Empty;
            var pro = typeof(CS.Settings).GetFields();
            foreach(var p in pro) {
                // GetRawConstantValue works only on const fields and returns an enum as its
                // underlying number, so the release field prints as a number.
                txt += p.Name + "=" + p.GetRawConstantValue().ToString() + Environment.NewLine;
            }
            return txt;
        }
        public class Settings {

            public const bool TEST_BENCH_OFFLINE = true;
            public const AISG.enum3GPPRelease TEST_3GPP_RELEASE_NUMBER = AISG.enum3GPPRelease.Release_6;
        }
    }

}
