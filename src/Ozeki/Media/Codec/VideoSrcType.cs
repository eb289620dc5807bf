/*
 * Byte-sized codes for video source picture sizes, numbered from one.
 */
namespace Ozeki.Media.Codec
{
  internal enum VideoSrcType : byte
  {
    SUB_CIF = 1,
    QCIF = 2,
    CIF = 3,
    CIF4 = 4,
    CIF16 = 5 //16*CIF resolution
  }
}
