/*
 * Helper that opens a Syncfusion checkbox whose value type TChecked is taken from the checked
 * value passed in. It then sets the checkbox's CSS class, checked value, change callback and the
 * expression that points at the bound value.
 */
namespace __Blazor.JoinWebUI.Components.AddEditPermesso {
    #pragma warning disable 219
    internal static class TypeInference {
        /// <summary>
        /// Each __seqN numbers one parameter frame, and the numbers must stay the same across
        /// renders so the diff matches frames.
        /// </summary>
        public static void CreateSfCheckBox_0<TChecked>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TChecked __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TChecked> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TChecked>> __arg3)
        {
            __builder.OpenComponent<global::Syncfusion.Blazor.Buttons.SfCheckBox<TChecked>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::Syncfusion.Blazor.Buttons.SfCheckBox<TChecked>.CssClass), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::Syncfusion.Blazor.Buttons.SfCheckBox<TChecked>.Checked), __arg1);
            __builder.AddComponentParameter(__seq2, nameof(global::Syncfusion.Blazor.Buttons.SfCheckBox<TChecked>.CheckedChanged), __arg2);
            __builder.AddComponentParameter(__seq3, nameof(global::Syncfusion.Blazor.Buttons.SfCheckBox<TChecked>.CheckedExpression), __arg3);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 219
