/*
 * Builds an OpenGL program from one text stream that holds both shader stages, separated by marker
 * lines. Both stages are compiled and their info logs reported, then the stages are linked into
 * one program. Uniform locations are looked up on first use and cached by name. The setters act on
 * whichever program is current, so Bind must come before SetParam.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace DortaZa.Drawing
{
    public class Shader : IDisposable
    {
        int program;
        int fragmentShader, vertexShader;
        Dictionary<string, int> paramPositions;

        public Shader(string name, StreamReader str)
        {
            StringBuilder vertcode = new StringBuilder();
            StringBuilder fragcode = new StringBuilder();

            // 0 means no marker seen yet, so lines before the first marker are dropped. A marker
            // only matches when the whole line is exactly "[vertex]" or "[fragment]". A marker
            // that appears again appends to the code already gathered for that stage.
            int section = 0;
            while (!str.EndOfStream)
            {
                string line = str.ReadLine();

                switch (line)
                {
                    case "[vertex]":
                        section = 1;
                        break;
                    case "[fragment]":
                        section = 2;
                        break;
                    default:
                        if (section == 1)
                            vertcode.AppendLine(line);
                        else if (section == 2)
                            fragcode.AppendLine(line);
                        break;
                }
            }


            vertexShader = GL.CreateShader(ShaderType.VertexShader);
            fragmentShader = GL.CreateShader(ShaderType.FragmentShader);

            GL.ShaderSource(vertexShader, vertcode.ToString());
            GL.ShaderSource(fragmentShader, fragcode.ToString());
            GL.CompileShader(vertexShader);
            GL.CompileShader(fragmentShader);

            // A failed compile, status 0, is only reported and does not throw. Linking still goes
            // ahead and its status is never checked.
            int status;

            GL.GetShader(vertexShader, ShaderParameter.CompileStatus,
                out status);
            OutputShaderInfo(name + " - vertex", vertexShader, status == 0);

            GL.GetShader(fragmentShader, ShaderParameter.CompileStatus,
                out status);
            OutputShaderInfo(name + " - fragment", fragmentShader, status == 0);

            program = GL.CreateProgram();
            GL.AttachShader(program, vertexShader);
            GL.AttachShader(program, fragmentShader);
            GL.LinkProgram(program);

            paramPositions = new Dictionary<string, int>();
        }

        /// <summary>
        /// Reports the info log as an error when error is true and logs it otherwise, so compiler
        /// warnings on success are still visible.
        /// </summary>
        static void OutputShaderInfo(string name, int shader, bool error)
        {
            string info;

            GL.GetShaderInfoLog(shader, out info);

            if (error)
                ResourceContext.OutputError("SHADER ERROR", name + ":\n" + info);
            else
                ResourceContext.Log("Shader output: " + name + ": \n" + info);
        }


        #region IDisposable Members

        public void Dispose()
        {
            // Setting program to zero makes a second Dispose do nothing.
            if (program != 0)
            {
                GL.DetachShader(program, vertexShader);
                GL.DetachShader(program, fragmentShader);
                GL.DeleteShader(vertexShader);
                GL.DeleteShader(fragmentShader);
                GL.DeleteProgram(program);
                program = 0;
            }
        }

        #endregion


        public void Bind()
        {
            GL.UseProgram(program);
        }
        public static void Unbind()
        {
            GL.UseProgram(0);
        }


        /// <summary>
        /// GL.GetUniformLocation returns -1 for a name that is unknown or optimised away. That -1
        /// is cached too, and OpenGL silently ignores uniform calls at location -1, so a misspelled
        /// name just does nothing.
        /// </summary>
        int GetParamPos(string param)
        {
            int r;

            if (!paramPositions.TryGetValue(param, out r))
            {
                r = GL.GetUniformLocation(program, param);
                paramPositions.Add(param, r);
            }

            return r;
        }
        public void SetParam(string param, float value)
        {
            int p = GetParamPos(param);
            GL.Uniform1(p, value);
        }
        public void SetParam(string param, int value)
        {
            int p = GetParamPos(param);
            GL.Uniform1(p, value);
        }
        public void SetParam(string param, Vector2 value)
        {
            int p = GetParamPos(param);
            GL.Uniform2(p, value);
        }
        /// <summary>
        /// Flattens the vectors into x, y, z triples, so two vectors become six floats. The count
        /// passed to GL is the number of vec3 elements, not floats, which fills a vec3 array
        /// uniform starting at param.
        /// </summary>
        public void SetParam(string param, Vector3[] values)
        {
            float[] arr = new float[values.Length * 3];
            for (int i = 0; i < values.Length; i++)
            {
                arr[i * 3] = values[i].X;
                arr[i * 3 + 1] = values[i].Y;
                arr[i * 3 + 2] = values[i].Z;
            }

            int p = GetParamPos(param);
            GL.Uniform3(p, values.Length, arr);
        }
    }
}
