/*
 * Checks whether a received byte stream arrived intact by running a 16-bit check over every byte.
 */
namespace Swap_Configuration.AISG
{
    static class Checksum
    {
        /// <summary>
        /// Builds one byte's entry in eight reflected shift-and-xor steps; only the low 8 bits of b
        /// count.
        /// </summary>
        public static int fcs_table(int b)
        {
            int curfcs = b & 0xff;

            for (int i = 0; i < 8; i++)
            {
                if ((curfcs & 0x01) == 1)
                {
                    curfcs = ((curfcs >> 1)
                                ^ 0x8408);
                }
                else
                {
                    curfcs = (curfcs >> 1);
                }
            }
            return ((curfcs & 0xffff));
        }

        public static bool fcsCheck(byte[] stream)
        {
            int fcs = 0xffff; /* Indeterminate */
            for (int i = 0; i < stream.Length; i++)
            {
                 fcs = (fcs >> 8) ^
                  (fcs_table((fcs ^ stream[i]) & 0xff));
            }
            // The trailing check bytes are included in the run, so an intact stream ends at this
            // fixed value, not zero.
            return (fcs == 0xF0B8);
        }
     }
}
