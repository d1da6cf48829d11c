/*
 * Holds a verification outcome, both input templates and the match score.
 */
namespace Miratix.Biometric
{
    public class ResultInfo
    {
        public bool Result;
        public byte[] RegTemplate;
        public byte[] VerTemplate;
        public int Score;
    }
}
