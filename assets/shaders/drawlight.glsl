[vertex]
#version 120
varying vec2 uv;
varying vec3 color1;
varying vec3 color2;
varying vec3 color3;
void main()
{
	uv = gl_MultiTexCoord0.xy;
	color1 = gl_Color.rgb;
	color2 = gl_SecondaryColor.rgb;
	color3 = gl_Normal;
	gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}
[fragment]
#version 120
uniform sampler2D tex;
varying vec2 uv;
varying vec3 color1;
varying vec3 color2;
varying vec3 color3;
void main()
{
	vec4 t = texture2D(tex, uv);
	gl_FragColor = vec4(color1 * t.r + color2 * t.g + color3 * t.b, t.a);
}
