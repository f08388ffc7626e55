/*
 * Empty abstract base that lets Nop-side constant classes extend AcConst.
 */
using TaldeLix.Core.Consts;

namespace Mango.Nop.Core;

public abstract class NopCommonConst : AcConst
{
}
