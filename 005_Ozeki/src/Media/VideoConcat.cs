using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// The columns and rows of a picture grid.
    /// </summary>
    public class ViewMatrix
    {
        /// <summary>
        /// Creates the grid.
        /// </summary>
        public ViewMatrix(int columns, int rows)
        {
            Columns = columns;
            Rows = rows;
        }

        /// <summary>The number of columns.</summary>
        public int Columns { get; private set; }

        /// <summary>The number of rows.</summary>
        public int Rows { get; private set; }
    }

    /// <summary>
    /// Puts the BGR24 pictures of several video senders into one grid picture: each source gets
    /// the cell it was added with, or else a cell in the order it was added (row by row), scaled to
    /// the cell, or, with CropPicture, cut to the cell's aspect first. While running, every picture
    /// of a source sends the whole grid on; cells with no picture yet stay black.
    /// </summary>
    public class VideoConcat : IVideoSender, IDisposable
    {
        private readonly object _sync = new object();
        private readonly List<IVideoSender> _senders = new List<IVideoSender>();
        private readonly Dictionary<IVideoSender, int> _cells = new Dictionary<IVideoSender, int>();
        private byte[] _grid;

        /// <summary>
        /// Creates a 1x1 grid of 320x240 cells.
        /// </summary>
        public VideoConcat()
        {
            ViewMatrix = new ViewMatrix(1, 1);
            GlobalCellResolution = new OzResolution(320, 240);
        }

        /// <summary>Raised with each grid picture.</summary>
        public event EventHandler<VideoData> DataSent;

        /// <summary>The columns and rows of the grid.</summary>
        public ViewMatrix ViewMatrix { get; set; }

        /// <summary>The size of one cell.</summary>
        public OzResolution GlobalCellResolution { get; set; }

        /// <summary>True to cut the pictures to the cells' aspect instead of stretching them.</summary>
        public bool CropPicture { get; set; }

        /// <summary>True while grid pictures are sent.</summary>
        public bool IsRunning { get; private set; }

        /// <summary>The sources in cell order.</summary>
        public IEnumerable<IVideoSender> Senders
        {
            get
            {
                lock (_sync)
                {
                    return _senders.OrderBy(CellOf).ToList();
                }
            }
        }

        /// <summary>The size of the grid picture.</summary>
        public OzResolution Resolution
        {
            get
            {
                OzResolution cell = GlobalCellResolution ?? new OzResolution();
                return new OzResolution(cell.Width * ViewMatrix.Columns, cell.Height * ViewMatrix.Rows);
            }
        }

        /// <summary>
        /// Adds a source in the next free cell; false when it is already a source.
        /// </summary>
        public bool AddSource(IVideoSender source)
        {
            return AddSource(source, -1);
        }

        /// <summary>
        /// Adds a source in the given cell (row by row; below 0: the next free cell); false when it
        /// is already a source.
        /// </summary>
        public bool AddSource(IVideoSender source, int cell)
        {
            lock (_sync)
            {
                if (source == null || _senders.Contains(source))
                {
                    return false;
                }
                _senders.Add(source);
                if (cell >= 0)
                {
                    _cells[source] = cell;
                }
                source.DataSent += Source_DataSent;
                return true;
            }
        }

        /// <summary>
        /// Removes a source; false when it is none.
        /// </summary>
        public bool RemoveSource(IVideoSender source)
        {
            lock (_sync)
            {
                if (source == null || !_senders.Remove(source))
                {
                    return false;
                }
                source.DataSent -= Source_DataSent;
                _cells.Remove(source);
                _grid = null;
                return true;
            }
        }

        /// <summary>
        /// Removes every source.
        /// </summary>
        public void ClearSources()
        {
            lock (_sync)
            {
                foreach (IVideoSender source in _senders.ToList())
                {
                    RemoveSource(source);
                }
            }
        }

        /// <summary>Starts sending grid pictures.</summary>
        public void Start()
        {
            IsRunning = true;
        }

        /// <summary>Stops sending grid pictures.</summary>
        public void Stop()
        {
            IsRunning = false;
        }

        private void Source_DataSent(object sender, VideoData picture)
        {
            VideoData grid;
            lock (_sync)
            {
                int cellIndex = _senders.Contains(sender as IVideoSender) ? CellOf(sender as IVideoSender) : -1;
                OzResolution size = Resolution;
                if (!IsRunning || cellIndex < 0 || cellIndex >= ViewMatrix.Columns * ViewMatrix.Rows || size.Width <= 0 || size.Height <= 0
                    || picture?.Format.CodecType != VideoType.RAW || picture.Data.Length < picture.Format.Width * picture.Format.Height * 3)
                {
                    return;
                }
                if (_grid == null || _grid.Length != size.Width * size.Height * 3)
                {
                    _grid = new byte[size.Width * size.Height * 3];
                }
                DrawCell(picture, cellIndex % ViewMatrix.Columns * GlobalCellResolution.Width, cellIndex / ViewMatrix.Columns * GlobalCellResolution.Height, size.Width);
                grid = new VideoData(new VideoFormat(VideoType.RAW, picture.Format.MaxFramerate, size, OzPixelFormat.BGR24), (byte[])_grid.Clone(), picture.Timestamp);
            }
            DataSent?.Invoke(this, grid);
        }

        private int CellOf(IVideoSender source)
        {
            return _cells.TryGetValue(source, out int cell) ? cell : _senders.IndexOf(source);
        }

        // Nearest-neighbour scaling of the picture (or of its centre, cropped) into one cell.
        private void DrawCell(VideoData picture, int left, int top, int gridWidth)
        {
            int cellWidth = GlobalCellResolution.Width, cellHeight = GlobalCellResolution.Height;
            int sourceWidth = picture.Format.Width, sourceHeight = picture.Format.Height;
            int fromX = 0, fromY = 0;
            if (CropPicture)
            {
                if ((long)sourceWidth * cellHeight > (long)sourceHeight * cellWidth)
                {
                    int width = sourceHeight * cellWidth / cellHeight;
                    fromX = (sourceWidth - width) / 2;
                    sourceWidth = width;
                }
                else
                {
                    int height = sourceWidth * cellHeight / cellWidth;
                    fromY = (sourceHeight - height) / 2;
                    sourceHeight = height;
                }
            }
            for (int y = 0; y < cellHeight; y++)
            {
                int sourceRow = (fromY + y * sourceHeight / cellHeight) * picture.Format.Width;
                int target = ((top + y) * gridWidth + left) * 3;
                for (int x = 0; x < cellWidth; x++, target += 3)
                {
                    Buffer.BlockCopy(picture.Data, (sourceRow + fromX + x * sourceWidth / cellWidth) * 3, _grid, target, 3);
                }
            }
        }

        /// <summary>
        /// Stops and removes every source.
        /// </summary>
        public void Dispose()
        {
            Stop();
            ClearSources();
        }
    }
}
