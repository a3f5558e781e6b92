using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Effects;

namespace EvveVex
{
    /// <summary>
    /// Shows an element in shades of grey (disabled look); Instance is shared. No shader compiler
    /// is part of this build, so the ps_2_0 shader is written here as its token stream:
    ///   def c0, 0.299, 0.587, 0.114, 0
    ///   dcl t0.xy
    ///   dcl_2d s0
    ///   texld r0, t0, s0
    ///   dp3 r1.xyz, r0, c0     (luminance, in all three colour channels)
    ///   mov r1.w, r0.w         (alpha kept)
    ///   mov oC0, r1
    /// </summary>
    public class GrayScaleEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(GrayScaleEffect), 0);

        static readonly uint[] Tokens =
        {
            0xFFFF0200,                                                 // ps_2_0
            0x05000051, 0xA00F0000, F(0.299f), F(0.587f), F(0.114f), 0, // def c0
            0x0200001F, 0x80000000, 0xB0030000,                         // dcl t0.xy
            0x0200001F, 0x90000000, 0xA00F0800,                         // dcl_2d s0
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,             // texld r0, t0, s0
            0x03000008, 0x80070001, 0x80E40000, 0xA0E40000,             // dp3 r1.xyz, r0, c0
            0x02000001, 0x80080001, 0x80E40000,                         // mov r1.w, r0
            0x02000001, 0x800F0800, 0x80E40001,                         // mov oC0, r1
            0x0000FFFF,                                                 // end
        };

        static uint F(float value)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
        }

        public GrayScaleEffect()
        {
            var code = new byte[Tokens.Length * 4];
            Buffer.BlockCopy(Tokens, 0, code, 0, code.Length);
            var shader = new PixelShader();
            shader.SetStreamSource(new MemoryStream(code));
            PixelShader = shader;
            UpdateShaderValue(InputProperty);
        }

        // after Tokens, which the constructor reads
        public static readonly GrayScaleEffect Instance = new GrayScaleEffect().Freezed();
    }
}
