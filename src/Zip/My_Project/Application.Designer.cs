#pragma warning disable 1591

namespace Zip.My {
    
    /// <summary>
    /// My 응용 프로그램에 대한 기본 구성을 제공합니다.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "8.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ApplicationBase {
        
        public MyApplication() {
        }
    }
}

#pragma warning restore 1591
