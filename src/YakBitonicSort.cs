/*
 * Sorts a GPU buffer with a bitonic sort run as compute-shader dispatches, using two scratch
 * buffers of 16-byte elements. The constructor picks a block size from the element count and finds
 * the matching kernels. It then pads the count to a power of two and allocates the scratch
 * buffers. Sort runs the Dist and Fill kernels, sorts within blocks, then sorts larger spans by
 * transposing between the two buffers. It ends by copying the result back into the input buffer.
 * Dispose releases the scratch buffers.
 */
using UnityEngine;

public class YakBitonicSort : System.IDisposable
{
    private const int    THREADS = 128;

    /// <summary>
    /// Largest and smallest counts the chosen block size can handle, set by the constructor; block
    /// 64 gives 4096 and 128.
    /// </summary>
    public int    MAX_ELEMENTS = 0;
    public int     MIN_ELEMENTS = 0;

    private int    MATRIX_WIDTH = 0;

    /// <summary>
    /// Set when the count falls outside MIN_ELEMENTS..MAX_ELEMENTS; Sort then returns at once and
    /// no buffers are allocated.
    /// </summary>
    private bool wrongSize = false;

    private ComputeBuffer  m_buffer1 = null;
    private ComputeBuffer  m_buffer2 = null;

    public int NumElements { get; private set; }

    private ComputeShader  bitonicSortCompute = null;
    private int m_bitonicKernel = -1;
    private int m_transposeKernel = -1;
    private int m_fillKernel = -1;
    private int m_copyKernel = -1;
    private int m_distKernel = -1;

    private int BITONIC_BLOCK_SIZE = 512;

    private int TRANSPOSE_BLOCK_SIZE = 16;

    public YakBitonicSort(int count, ComputeShader bitonicSortComputeIn)
    {
        bitonicSortCompute = bitonicSortComputeIn;

        // Each count range picks a block size whose square is the range's top, e.g. 16384 =
        // 128*128, and a transpose tile of one 32nd of the block; counts over 262144 use 1024 and
        // 32.
        if (count <= 4096)
        {

            BITONIC_BLOCK_SIZE = 64;
            TRANSPOSE_BLOCK_SIZE = 2;

            m_bitonicKernel = bitonicSortCompute.FindKernel("BitonicSort64");
            m_transposeKernel = bitonicSortCompute.FindKernel("MatrixTranspose2");
        }
        else if(count <= 16384)
        {
            BITONIC_BLOCK_SIZE = THREADS;
            TRANSPOSE_BLOCK_SIZE = 4;

            m_bitonicKernel = bitonicSortCompute.FindKernel("BitonicSort128");
            m_transposeKernel = bitonicSortCompute.FindKernel("MatrixTranspose4");
        }
        else if(count <= 65536)
        {
            BITONIC_BLOCK_SIZE = 256;
            TRANSPOSE_BLOCK_SIZE = 8;

            m_bitonicKernel = bitonicSortCompute.FindKernel("BitonicSort256");
            m_transposeKernel = bitonicSortCompute.FindKernel("MatrixTranspose8");
        }
        else if(count <= 262144)
        {
            BITONIC_BLOCK_SIZE = 512;
            TRANSPOSE_BLOCK_SIZE = 16;

            m_bitonicKernel = bitonicSortCompute.FindKernel("BitonicSort512");
            m_transposeKernel = bitonicSortCompute.FindKernel("MatrixTranspose16");
        }
        else
        {
            BITONIC_BLOCK_SIZE = 1024;
            TRANSPOSE_BLOCK_SIZE = 32;

            m_bitonicKernel = bitonicSortCompute.FindKernel("BitonicSort1024");
            m_transposeKernel = bitonicSortCompute.FindKernel("MatrixTranspose32");
        }

        m_fillKernel = bitonicSortCompute.FindKernel("Fill");
        m_distKernel = bitonicSortCompute.FindKernel("Dist");
        m_copyKernel = bitonicSortCompute.FindKernel("Copy");

        MAX_ELEMENTS = BITONIC_BLOCK_SIZE * BITONIC_BLOCK_SIZE;
        MIN_ELEMENTS = BITONIC_BLOCK_SIZE * TRANSPOSE_BLOCK_SIZE;
        MATRIX_WIDTH = BITONIC_BLOCK_SIZE;

        // Counts below the chosen range's minimum are refused, not moved to a smaller block: 100
        // elements pick block 64, whose minimum of 128 turns the sorter off, as does any count
        // over 1048576.
        if (count < MIN_ELEMENTS || count > MAX_ELEMENTS)
        {
            wrongSize = true;
                return;
        }

        // Buffers are sized to the padded count, not to count itself.
        NumElements = FindNumElements(count);

        m_buffer1 = new ComputeBuffer(NumElements, 16);
        m_buffer2 = new ComputeBuffer(NumElements, 16);
    }

    /// <summary>
    /// Both buffers stay null when the size was refused, so each is checked before release.
    /// </summary>
    public void Dispose()
    {
        if (m_buffer1 != null) m_buffer1.Release();
        if (m_buffer2 != null) m_buffer2.Release();
    }

    /// <summary>
    /// The input buffer is overwritten with the sorted result by the final Copy dispatch.
    /// </summary>
    public void Sort(ComputeBuffer input, ComputeBuffer vbo, Matrix4x4 camMatrix)
    {
        if (wrongSize) return;

        // Width holds the real element count for Dist and Fill here and again for Copy at the end,
        // while the sort passes reuse it for matrix sizes.
        int sourceCount = input.count;

        bitonicSortCompute.SetInt("Width", sourceCount);
        bitonicSortCompute.SetBuffer(m_fillKernel, "Input", input);
        bitonicSortCompute.SetBuffer(m_fillKernel, "Data", m_buffer1);
        bitonicSortCompute.SetBuffer(m_fillKernel, "g_SourceVBO", vbo); //vbo
        bitonicSortCompute.SetMatrix("camMatrix", camMatrix);

        //Dist
        bitonicSortCompute.SetBuffer(m_distKernel, "g_SourceVBO", vbo); //vbo
        bitonicSortCompute.SetBuffer(m_distKernel, "Input", input);
        bitonicSortCompute.SetInt("vCount", vbo.count);
        // One extra group covers the remainder: 5000 elements at 128 threads give 40 groups, 5120
        // threads.
        bitonicSortCompute.Dispatch(m_distKernel, 1 + (sourceCount / THREADS), 1, 1);

        
        // NumElements is a power of two no smaller than 128 (64*2 at least), so this group count
        // covers it exactly.
        bitonicSortCompute.Dispatch(m_fillKernel, NumElements / THREADS, 1, 1);

        // Data is viewed as h rows of MATRIX_WIDTH: 8192 elements at block 128 give h = 64.
        int h = NumElements / BITONIC_BLOCK_SIZE;
        bitonicSortCompute.SetInt("Width", h);
        bitonicSortCompute.SetInt("Height", MATRIX_WIDTH);
        bitonicSortCompute.SetBuffer(m_bitonicKernel, "Data", m_buffer1);

        // These passes sort each block-sized run on its own, for levels 2, 4, ... up to the block
        // size.
        for (int level = 2; level <= BITONIC_BLOCK_SIZE; level <<= 1)
        {
            bitonicSortCompute.SetInt("Level", level);
            bitonicSortCompute.SetInt("LevelMask", level);

            bitonicSortCompute.Dispatch(m_bitonicKernel, NumElements / BITONIC_BLOCK_SIZE, 1, 1);
        }

        // Then sort the rows and columns for the levels > than the block size
        // Transpose. Sort the Columns. Transpose. Sort the Rows.
        for (int level = (BITONIC_BLOCK_SIZE << 1); level <= NumElements; level <<= 1)
        {
            // Level and LevelMask are scaled down by the block size for the column sort; at the
            // last level, level equals NumElements and the mask becomes 0. With 8192 elements at
            // block 128 this loop runs for 256 through 8192, six times.
            bitonicSortCompute.SetInt("Level", level / BITONIC_BLOCK_SIZE);
            bitonicSortCompute.SetInt("LevelMask", (level & ~NumElements) / BITONIC_BLOCK_SIZE);
            bitonicSortCompute.SetInt("Width", MATRIX_WIDTH);
            bitonicSortCompute.SetInt("Height", h);

            bitonicSortCompute.SetBuffer(m_transposeKernel, "Input", m_buffer1);
            bitonicSortCompute.SetBuffer(m_transposeKernel, "Data", m_buffer2);
            // Square tiles of TRANSPOSE_BLOCK_SIZE need h to be at least that size, which the
            // MIN_ELEMENTS check ensures.
            bitonicSortCompute.Dispatch(m_transposeKernel, MATRIX_WIDTH / TRANSPOSE_BLOCK_SIZE, h / TRANSPOSE_BLOCK_SIZE, 1);

            // Sort the transposed column data
            bitonicSortCompute.SetBuffer(m_bitonicKernel, "Data", m_buffer2);
            bitonicSortCompute.Dispatch(m_bitonicKernel, NumElements / BITONIC_BLOCK_SIZE, 1, 1);

            // The row sort then runs the full block level with the real level as the mask.
            bitonicSortCompute.SetInt("Level", BITONIC_BLOCK_SIZE);
            bitonicSortCompute.SetInt("LevelMask", level);
            bitonicSortCompute.SetInt("Width", h);
            bitonicSortCompute.SetInt("Height", MATRIX_WIDTH);

            // Then transpose back
            bitonicSortCompute.SetBuffer(m_transposeKernel, "Input", m_buffer2);
            bitonicSortCompute.SetBuffer(m_transposeKernel, "Data", m_buffer1);
            bitonicSortCompute.Dispatch(m_transposeKernel, h / TRANSPOSE_BLOCK_SIZE, MATRIX_WIDTH / TRANSPOSE_BLOCK_SIZE, 1);

            // Sort the row data
            bitonicSortCompute.SetBuffer(m_bitonicKernel, "Data", m_buffer1);
            bitonicSortCompute.Dispatch(m_bitonicKernel, NumElements / BITONIC_BLOCK_SIZE, 1, 1);
        }

        // Width is restored to the real count before Copy moves buffer1 back into the input
        // buffer.
        bitonicSortCompute.SetInt("Width", sourceCount);
        bitonicSortCompute.SetBuffer(m_copyKernel, "Input", m_buffer1);
        bitonicSortCompute.SetBuffer(m_copyKernel, "Data", input);
        bitonicSortCompute.Dispatch(m_copyKernel, NumElements / THREADS, 1, 1);
    }

    /// <summary>
    /// Returns the smallest block*p not below count, with p doubling from the transpose size: count
    /// 5000 at block 128 tries 512, 1024, 2048 and 4096, and stops at 8192. The do-while gives at
    /// least block*transpose even for tiny counts.
    /// </summary>
    private int FindNumElements(int count)
    {
        int result;
        int p = TRANSPOSE_BLOCK_SIZE;
        do
        {
            result = BITONIC_BLOCK_SIZE * p;
            p = p << 1;
        }
        while (result < count);
        return result;
    }

}
