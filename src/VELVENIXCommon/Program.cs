/*
 * Entry point that ignores its arguments and returns without doing anything.
 */
using Ozeki.Common;

namespace VELVENIXCommon{
    class Program{
        static void Main(string[] args){

        }

    }

}
