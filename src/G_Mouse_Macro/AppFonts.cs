using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace G_Mouse_Macro
{
    /// <summary>
    /// 임베디드 리소스에 포함된 폰트를 제공한다.
    /// 폰트 파일은 임베디드 리소스로 포함되어 있어 exe 단일파일 배포에서도
    /// 파일 존재 여부와 무관하게 동작한다.
    /// 임베디드 폰트를 불러오지 못할 경우 시스템 폰트 후보로 폴백한다.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal static class AppFonts
    {
        private static readonly System.Drawing.Text.PrivateFontCollection PrivateFonts =
            new System.Drawing.Text.PrivateFontCollection();

        // AddMemoryFont에 넘긴 unmanaged 메모리는 애플리케이션 수명 동안 유지해야 하므로
        // 해제하지 않고 보관한다.
        private static readonly System.Collections.Generic.List<IntPtr> FontMemory =
            new System.Collections.Generic.List<IntPtr>();

        /// <summary>Inter 폰트 — 임베디드 리소스 기반 (실패 시 시스템 폰트로 대체)</summary>
        public static readonly System.Drawing.FontFamily PrimaryFont =
            LoadEmbedded("G_Macro_Inter.ttf") ?? Resolve("Inter", "Segoe UI");

        /// <summary>MaplePro 폰트 — 임베디드 리소스 기반 (실패 시 시스템 폰트로 대체)</summary>
        public static readonly System.Drawing.FontFamily FallbackFont =
            LoadEmbedded("G_Macro_MaplePro.ttf") ?? Resolve("Segoe UI");

        /// <summary>
        /// Any failure returns null instead of throwing, so the field initializers can fall through
        /// ?? to Resolve.
        /// </summary>
        private static System.Drawing.FontFamily LoadEmbedded(string fileNameSuffix)
        {
            try
            {
                var asm = typeof(AppFonts).Assembly;
                // Matches the first resource name that ends with the suffix, case-insensitively,
                // so any prefix on the resource name does not matter.
                var res = System.Array.Find(asm.GetManifestResourceNames(),
                    n => n.EndsWith(fileNameSuffix, System.StringComparison.OrdinalIgnoreCase));
                if (res == null) return null;
                using (var st = asm.GetManifestResourceStream(res))
                {
                    if (st == null) return null;
                    var bytes = new byte[st.Length];
                    int off = 0;
                    // Stream.Read may return fewer bytes than requested, so the loop keeps reading
                    // until the buffer is full or the stream ends.
                    while (off < bytes.Length)
                    {
                        int n = st.Read(bytes, off, bytes.Length - off);
                        if (n <= 0) break;
                        off += n;
                    }
                    var ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(bytes.Length);
                    System.Runtime.InteropServices.Marshal.Copy(bytes, 0, ptr, bytes.Length);
                    PrivateFonts.AddMemoryFont(ptr, bytes.Length);
                    FontMemory.Add(ptr);
                    // Both fonts go into one shared collection, so the last family is taken rather
                    // than the first.
                    return PrivateFonts.Families.Length == 0 ? null : PrivateFonts.Families[PrivateFonts.Families.Length - 1];
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Names are tried in order because FontFamily throws for a font that is not installed.
        /// GenericSansSerif is the final fallback.
        /// </summary>
        private static System.Drawing.FontFamily Resolve(params string[] candidates)
        {
            foreach (var name in candidates)
            {
                try { return new System.Drawing.FontFamily(name); }
                catch { }
            }
            return System.Drawing.FontFamily.GenericSansSerif;
        }
    }
}
