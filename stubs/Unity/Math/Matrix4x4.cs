// Stand-in for the Unity engine: Matrix4x4, a 4x4 transform matrix (column vectors, mRowColumn fields).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = m.m11 = m.m22 = m.m33 = 1.0f;
                return m;
            }
        }

        /// <summary>
        /// Row and column are not checked one by one; only the flat index row * 4 + column decides,
        /// so [0, 5] reads m11 here, whereas Unity, which indexes row + column * 4, throws for it.
        /// </summary>
        public float this[int row, int column]
        {
            get
            {
                return (row * 4 + column) switch
                {
                    0 => m00, 1 => m01, 2 => m02, 3 => m03,
                    4 => m10, 5 => m11, 6 => m12, 7 => m13,
                    8 => m20, 9 => m21, 10 => m22, 11 => m23,
                    12 => m30, 13 => m31, 14 => m32, 15 => m33,
                    _ => throw new IndexOutOfRangeException(),
                };
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: m00 = value; break;
                    case 1: m01 = value; break;
                    case 2: m02 = value; break;
                    case 3: m03 = value; break;
                    case 4: m10 = value; break;
                    case 5: m11 = value; break;
                    case 6: m12 = value; break;
                    case 7: m13 = value; break;
                    case 8: m20 = value; break;
                    case 9: m21 = value; break;
                    case 10: m22 = value; break;
                    case 11: m23 = value; break;
                    case 12: m30 = value; break;
                    case 13: m31 = value; break;
                    case 14: m32 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            float x = rotation.x, y = rotation.y, z = rotation.z, w = rotation.w;
            Matrix4x4 m = new Matrix4x4();
            m.m00 = (1.0f - 2.0f * (y * y + z * z)) * scale.x;
            m.m10 = 2.0f * (x * y + w * z) * scale.x;
            m.m20 = 2.0f * (x * z - w * y) * scale.x;
            m.m01 = 2.0f * (x * y - w * z) * scale.y;
            m.m11 = (1.0f - 2.0f * (x * x + z * z)) * scale.y;
            m.m21 = 2.0f * (y * z + w * x) * scale.y;
            m.m02 = 2.0f * (x * z + w * y) * scale.z;
            m.m12 = 2.0f * (y * z - w * x) * scale.z;
            m.m22 = (1.0f - 2.0f * (x * x + y * y)) * scale.z;
            m.m03 = position.x;
            m.m13 = position.y;
            m.m23 = position.z;
            m.m33 = 1.0f;
            return m;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 m = new Matrix4x4();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return m;
        }

        // Affine transform of a point (ignores the projective row).
        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        public Vector3 GetPosition() => new Vector3(m03, m13, m23);

        // General inverse by Gauss-Jordan elimination; zero matrix when singular.
        public Matrix4x4 inverse
        {
            get
            {
                double[,] a = new double[4, 8];
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        a[r, c] = this[r, c];
                    }
                    a[r, r + 4] = 1.0;
                }
                for (int col = 0; col < 4; col++)
                {
                    int pivot = col;
                    for (int r = col + 1; r < 4; r++)
                    {
                        if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        {
                            pivot = r;
                        }
                    }
                    if (Math.Abs(a[pivot, col]) < 1e-12)
                    {
                        return new Matrix4x4();
                    }
                    for (int c = 0; c < 8; c++)
                    {
                        (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                    }
                    double d = a[col, col];
                    for (int c = 0; c < 8; c++)
                    {
                        a[col, c] /= d;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        if (r != col && a[r, col] != 0.0)
                        {
                            double f = a[r, col];
                            for (int c = 0; c < 8; c++)
                            {
                                a[r, c] -= f * a[col, c];
                            }
                        }
                    }
                }
                Matrix4x4 m = new Matrix4x4();
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        m[r, c] = (float)a[r, c + 4];
                    }
                }
                return m;
            }
        }
    }
}
