using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using FendaDex;

namespace Match3
{
    /// <summary>
    /// Finds matches and swap hints on an integer grid of tile ids. Cells holding 0 or less never
    /// start or join a match, and found cells are set to -1 so later searches skip them.
    /// </summary>
    public class MatchCheckerGrid
    {
        int _sizeX;
        int _sizeY;
        MultiIntArray _grid;
        MatchPatternsConfig _patternsConfig;
        MatchPatternsConfig _preSwapPatternsConfig;
        List<GridPosition> _tempList;
        HashSet<GridPosition> _obstacleSet;


        /// <summary>
        /// Default constructor. This which should be called when a new grid is created.
        /// </summary>
        /// <param name="width">Horizontal size of grid</param>
        /// <param name="height">Vertical size of grid</param>
        /// <param name="patternsConfig">The match patterns holder if it exists</param>
        public MatchCheckerGrid(int width, int height, MatchPatternsConfig patternsConfig = null)
        {
            // Patterns are loaded and their rotations precalculated before the grid exists. width
            // and height are the exclusive bounds of whole-board searches.
            _patternsConfig = patternsConfig;
            InitPatterns();
            _tempList = new List<GridPosition>(5);
            _grid = new MultiIntArray(width, height);
            _sizeX = width;
            _sizeY = height;
            _obstacleSet = new HashSet<GridPosition>();
        }



        /// <summary>
        /// Copies the logical grid from a different class to check matches for it.
        /// </summary>
        /// <param name="grid"></param>
        public void SetLogicalGrid(MultiIntArray grid)
        {
            if (grid == null)
            {
                FenleLix.LogError("MatchCheckerGrid: grid is null!");
            }
            _grid = new MultiIntArray(grid);
            _sizeX = grid.Width;
            _sizeY = grid.Height;
        }

        /// <summary>
        /// Updates the logical grid with a triplet id - the tile value - and its position in the grid.
        /// </summary>
        /// <param name="x">Horizontal position</param>
        /// <param name="y">Vertical position</param>
        /// <param name="id">Tile value</param>
        public void UpdateCell(int x, int y, int id)
        {
            if (x >= _grid.Width)
            {
                FenleLix.LogError("MatchCheckerGrid: x is out of bounds");
            }
            if (y >= _grid.Height)
            {
                FenleLix.LogError("MatchCheckerGrid: y is out of bounds");
            }
            _grid[x, y] = id;
        }

        /// <summary>
        /// Gets the id of a tile in a certain position.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int GetCellValue(int x, int y)
        {
            if (x >= _grid.Width)
            {
                FenleLix.LogError("MatchCheckerGrid: x is out of bounds");
            }
            if (y >= _grid.Height)
            {
                FenleLix.LogError("MatchCheckerGrid: y is out of bounds");
            }
            return _grid[x, y];
        }

        public MatchPatternsConfig GetPatternsConfig()
        {
            return _patternsConfig;
        }



        /// <summary>
        /// Use a recnstrucion of the grid to search for a given pattern in if.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="tilesOnPattern"></param>
        /// <param name="startPosition"></param>
        /// <param name="endPosition"></param>
        /// <returns></returns>
        int SearchPattern(MultiBoolArray pattern, ref List<GridPosition> tilesOnPattern, GridPosition startPosition, GridPosition endPosition)
        {
            // Returns the matched id, or -1. tilesOnPattern ends holding the cells under true
            // pattern entries. Example: for a 3x1 pattern on row [1,5,5,5], column 1 breaks the
            // run of 1, the scan retries it as the pattern's first column, and it returns 5 with
            // cells (1,0), (2,0), (3,0).
            int found = -1;

            tilesOnPattern.Clear();

            for (int j = startPosition.y; j < endPosition.y; j++)
            {
                int piecesFound = 0;
                found = -1;
                // piecesFound is the pattern column being compared with grid column i, so
                // consecutive grid columns fill consecutive pattern columns. Columns need no
                // bounds check because i stays below endPosition.x.
                for (int i = startPosition.x; i < endPosition.x; i++)
                {
                    for (int k = 0; k < pattern.Height; k++)
                    {
                        // A pattern reaching below the window cannot match at this row.
                        if (j + k >= endPosition.y)
                        {
                            found = -1;

                            break;
                        }

                        //Piece is necessary for the pattern
                        bool patternPiece = pattern[piecesFound, k];
                        //Piece is part of the grid
                        int gridPiece = _grid[i, j + k];
                        // The first true cell holding a positive id fixes found. Every later true
                        // cell, across all columns of this placement, must carry the same id.
                        if (patternPiece == true && found <= 0 && gridPiece > 0)
                        {
                            tilesOnPattern.Clear();
                            found = gridPiece;
                        }

                        if (patternPiece == false)
                        {
                            continue;
                        }

                        if (found != gridPiece || found == -1)
                        {
                            tilesOnPattern.Clear();
                            found = -1;
                            break;
                        }

                        GridPosition tempCell = new GridPosition(i, j + k);
                        tilesOnPattern.Add(tempCell);

                    }

                    // A placement that fails after its first column restarts with the current grid
                    // column as the pattern's first column; the i-- cancels the loop increment.
                    if (piecesFound > 0 && found == -1)
                    {
                        tilesOnPattern.Clear();
                        i--;
                        piecesFound = 0;
                    }
                    else if (found != -1)
                    {
                        piecesFound++;
                    }

                    if (piecesFound == pattern.Width)
                    {
                        break;
                    }
                }

                if (piecesFound == pattern.Width)
                {
                    return found;
                }
            }
            tilesOnPattern.Clear();
            return -1;
        }

        /// <summary>
        /// Initializes a search of one specific pattern in the logical grid.
        /// If a location x,y is passed the search will be made in a given area, otherwise the whole board
        /// will be used for the search
        /// </summary>
        /// <param name="config"></param>
        /// <param name="tiles"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int SearchPattern(MatchPattern config, ref List<GridPosition> tiles, int x = -1, int y = -1)
        {
            // Capacity cannot be set below the list's Count without throwing.
            tiles.Capacity = 99;
            int found = -1;

            // Rotations are tried in order, and the first one that matches wins.
            List<MultiBoolArray> boolArrays = config.rotations;
            for (int k = 0; k < boolArrays.Count; k++)
            {
                GridPosition startPosition;
                GridPosition endPosition;

                // Both coordinates must be non-negative to limit the search; otherwise the whole
                // board is used. The window holds every placement whose bounding box covers (x,
                // y). Example: width 3, x = 4 and _sizeX = 9 give columns 2 to 6.
                if (x >= 0 && y >= 0)
                {
                    startPosition.x = (x - boolArrays[k].Width + 1 <= 0) ? 0 : x - boolArrays[k].Width + 1;
                    endPosition.x = (x + boolArrays[k].Width >= _sizeX) ? _sizeX : x + boolArrays[k].Width;

                    startPosition.y = (y - boolArrays[k].Height + 1 <= 0) ? 0 : y - boolArrays[k].Height + 1;
                    endPosition.y = (y + boolArrays[k].Height >= _sizeY) ? _sizeY : y + boolArrays[k].Height;
                }
                else
                {
                    startPosition.x = 0;
                    endPosition.x = _sizeX;

                    startPosition.y = 0;
                    endPosition.y = _sizeY;
                }

                found = SearchPattern(boolArrays[k], ref tiles, startPosition, endPosition);

                if (found != -1)
                {
                    return found;
                }

                tiles.Clear();
            }
            return found;
        }

        /// <summary>
        /// Function that searches the board for any matches that exist.
        /// It does this by searching for the basic pattern - which is a match of 3 tiles
        /// <para> 
        /// Since matches can result form a swap or from a cascade (fall of pieces that creates match in patterns that are not basic), this function has the ability to
        /// store the logical grid in a "restore" grid and restore the logical grid with there values, after it is done with its search.
        /// This is to be able to use it with any kind of matching.
        /// </para>
        /// </summary>
        /// <param name="matches">A reference to the vector of matches that exist</param>
        /// <param name="shouldReset">Boolean to know if the grid needs to be reset</param>
        /// <returns></returns>
        public bool FindMatches(ref List<Match> matches, bool shouldReset = false)
        {
            MultiIntArray restoreGrid = null;
            if (shouldReset)
            {
                restoreGrid = new MultiIntArray(_grid);
            }
            if (_patternsConfig.basicPattern == null)
            {
                FenleLix.LogError("MatchCheckerGrid: Basic pattern is not defined");
            }
            bool result = false;
            // Each pass consumes the cells it matches, so the basic search eventually finds
            // nothing and the loop ends.
            do
            {
                SearchPattern(_patternsConfig.basicPattern, ref _tempList);
                if (_tempList.Count == 0)
                {
                    break;
                }
                // Every pattern is tried around the first cell of the basic match, in list order.
                result = FindMatches(ref matches, _tempList.First().x, _tempList.First().y);
            }
            while (result);

            // Only with shouldReset is the grid restored; otherwise matched cells stay at -1.
            if (shouldReset)
            {
                _grid = restoreGrid;
            }
            return result;
        }

        /// <summary>
        /// For any of the patterns, it searches and formats a match if one exists.
        /// It uses all 8 rotation grids - the 3 rotations of 90, 180, 270 the grid and the
        /// mirror of each one - and will subtract from the logical grid any tiles that are part
        /// of any found match.
        /// </summary>
        /// <param name="matches">A reference to the vector of matches that exist</param>
        /// <param name="x">Horizontal position of the last swap that happened</param>
        /// <param name="y">Vertical position of the last swap that happened</param>
        /// <param name="fromSwap">Boolean that defines if we are looking for a match from a player swap or not</param>
        /// <returns></returns>
        public bool FindMatches(ref List<Match> matches, int x, int y, bool fromSwap = false)
        {
            if (_patternsConfig == null)
            {
                FenleLix.LogError("MatchCheckerGrid: Null config");
            }
            int foundOne = -1;
            // After each hit the pattern loop restarts from index 0, so list order is priority.
            // The loop ends after a full pass with no hit.
            do
            {
                for (int i = 0; i < _patternsConfig.patterns.Count; i++)
                {
                    MatchPattern pattern = _patternsConfig.patterns[i];
                    if (pattern == null)
                    {
                        FenleLix.LogError("MatchCheckerGrid: Null MatchPattern");
                    }
                    foundOne = SearchPattern(pattern, ref _tempList, x, y);
                    if (foundOne != -1)
                    {
                        // By default the centre is (x, y), so matches from a swap are centred on
                        // the swap cell.
                        GridPosition patternCenter = new GridPosition { x = x, y = y };

                        for (int j = 0; j < _tempList.Count; j++)
                        {
                            UpdateCell(_tempList[j].x, _tempList[j].y, -1);
                        }

                        if (pattern.destroyType != DestroyMethod.Default && fromSwap == false)
                        {
                            patternCenter = GetPatternCenter(ref _tempList, pattern);
                        }

                        Match match = new Match(i, ref _tempList, patternCenter, foundOne);
                        matches.Add(match);
                        break;
                    }
                }
            }
            while (foundOne != -1);

            // Also true when the caller passed in a list that already held matches.
            return matches.Count > 0;
        }

        /// <summary>
        /// Searches pre swap patterns for possible matches on the board.
        /// It does this by scanning each pattern for matches and then formats
        /// the matches found into hints.
        /// </summary>
        /// <param name="hints">A reference to a vector of hints</param>
        /// <param name="nHints">The number of hints to be found</param>
        /// <returns></returns>
        public bool FindMatchHints(ref List<MatchHint> hints, int nHints)
        {
            // Works on the live grid and restores the copy at the end, so callers see no change.
            MultiIntArray restoreGrid = new MultiIntArray(_grid);
            List<MatchPattern> patterns = _preSwapPatternsConfig.patterns;
            List<GridPosition> tempList = new List<GridPosition>();
            bool foundMatch;
            do
            {
                foundMatch = false;
                for (int i = 0; i < patterns.Count; i++)
                {
                    tempList.Clear();
                    MatchPattern pattern = patterns[i];
                    SearchPattern(pattern, ref tempList);
                    for (int j = 0; j < tempList.Count; j++)
                    {
                        UpdateCell(tempList[j].x, tempList[j].y, -1);
                    }
                    if (tempList.Count > 0)
                    {
                        MatchHint hint = new MatchHint(ref tempList);

                        // A hint counts only when neither the piece to swap nor its target cell is
                        // an obstacle.
                        if (_obstacleSet.Contains(hint.pieceToSwap) == false && _obstacleSet.Contains(hint.pieceToSwap + hint.direction) == false)
                        {
                            if (hints.Contains(hint) == false)
                            {
                                foundMatch = true;
                                hints.Add(hint);

                                // A new hint's cells are restored so other patterns in this pass
                                // can use them. When the same placement is found again it is a
                                // duplicate, and its cells then stay at -1.
                                for (int j = 0; j < tempList.Count; j++)
                                {
                                    GridPosition piece = tempList[j];
                                    UpdateCell(piece.x, piece.y, restoreGrid[piece.x, piece.y]);
                                }
                            }
                        }
                        else
                        {
                            // Obstacle cells stay at -1 so this placement cannot recur; its other
                            // cells stay usable.
                            for (int j = 0; j < tempList.Count; j++)
                            {
                                GridPosition piece = tempList[j];
                                if (_obstacleSet.Contains(piece) == false)
                                {
                                    UpdateCell(piece.x, piece.y, restoreGrid[piece.x, piece.y]);
                                }
                            }
                        }
                    }
                }
                // Checked only after a full pass, so a pass can push the count past nHints. After
                // that only a pass with no new hint ends the loop.
                if (hints.Count == nHints)
                {
                    break;
                }
            }
            while (foundMatch);

            _grid = restoreGrid;

            return hints.Count > 0;
        }

        /// <summary>
        /// Searches pre swap patterns for possible matches on the board.
        /// Uses a more time consuming approach to find the maximum number of hints 
        /// that exist in the board.
        /// </summary>
        /// <param name="hints">A reference to a vector of hints</param>
        /// <param name="nHints">The number of hints to be found</param>
        /// <returns></returns>
        public bool FindAllMatchHints(ref List<MatchHint> hints, int nHints)
        {
            MultiIntArray restoreGrid = new MultiIntArray(_grid);
            List<MatchPattern> patterns = _preSwapPatternsConfig.patterns;
            List<GridPosition> tempList = new List<GridPosition>();
            List<GridPosition> tempList2 = new List<GridPosition>();
            HashSet<MatchHint> hintSet = new HashSet<MatchHint>();
            // Each pattern is exhausted on its own, and the grid is restored between patterns.
            for (int p = 0; p < patterns.Count; p++)
            {
                if (hints.Count >= nHints)
                {
                    break;
                }
                MatchPattern pattern = patterns[p];
                bool foundMatch;
                do
                {
                    if (hints.Count >= nHints)
                    {
                        break;
                    }

                    tempList.Clear();
                    foundMatch = false;
                    SearchPattern(pattern, ref tempList);
                    // In a do-while, continue jumps to the condition; with foundMatch false, this
                    // pattern's loop ends.
                    if (tempList.Count <= 0)
                    {
                        continue;
                    }

                    MatchHint firstHint = new MatchHint(ref tempList);
                    foundMatch = true;
                    // Only obstacle cells are set to -1, which stops this placement from matching
                    // again.
                    if (_obstacleSet.Contains(firstHint.pieceToSwap) == true)
                    {
                        for (int j = 0; j < tempList.Count; j++)
                        {
                            GridPosition piece = tempList[j];
                            if (_obstacleSet.Contains(piece) == true)
                            {
                                UpdateCell(piece.x, piece.y, -1);
                            }
                        }
                        continue;
                    }
                    if (hintSet.Contains(firstHint) == false)
                    {
                        if (_obstacleSet.Contains(firstHint.pieceToSwap + firstHint.direction) == false)
                        {
                            hints.Add(firstHint);
                            hintSet.Add(firstHint);
                        }
                    }

                    // Each cell is blanked in turn to look for an overlapping placement of the
                    // same pattern, then restored to its original value.
                    for (int j = 0; j < tempList.Count; j++)
                    {
                        tempList2.Clear();
                        GridPosition piece = tempList[j];
                        UpdateCell(piece.x, piece.y, -1);
                        SearchPattern(pattern, ref tempList2, piece.x, piece.y);
                        UpdateCell(piece.x, piece.y, restoreGrid[piece.x, piece.y]);
                        if (tempList2.Count > 0)
                        {
                            MatchHint secondHint = new MatchHint(ref tempList2);
                            if (_obstacleSet.Contains(secondHint.pieceToSwap) == false)
                            {
                                if (_obstacleSet.Contains(secondHint.pieceToSwap + secondHint.direction) == false)
                                { 
                                    if (hintSet.Contains(secondHint) == false)
                                    {
                                        hints.Add(secondHint);
                                        hintSet.Add(secondHint);
                                    }
                                }
                            }
                        }
                    }
                    // The whole placement is consumed so the next search finds a different one.
                    for (int j = 0; j < tempList.Count; j++)
                    {
                        GridPosition piece = tempList[j];
                        UpdateCell(piece.x, piece.y, -1);
                    }

                }
                while (foundMatch);
                // Duplicates are only filtered within one pattern.
                hintSet.Clear();
                // A fresh copy keeps restoreGrid unchanged for the restores above and for the next
                // pattern.
                _grid = new MultiIntArray(restoreGrid);
            }

            return hints.Count > 0;
        }

        public void AddObstacle(int x, int y)
        {
            GridPosition pos = new GridPosition(x, y);
            _obstacleSet.Add(pos);
        }

        public void RemoveObstable(int x, int y)
        {
            GridPosition pos = new GridPosition(x, y);
            _obstacleSet.Remove(pos);
        }

        /// <summary>
        /// Gets the center point of the matched pattern.
        /// Usually this is the central location of the pattern and is used to define what piece should be created from the combo.
        /// </summary>
        /// <param name="matchedPieces">Reference to the match's piece vector</param>
        /// <param name="pattern">The match's pattern</param>
        /// <returns></returns>
        GridPosition GetPatternCenter(ref List<GridPosition> matchedPieces, MatchPattern pattern)
        {
            GridPosition gridPosition = new GridPosition();

            // A two-dimensional pattern needs at least one column and one row holding more than
            // one matched cell, otherwise First() throws. Example: T cells (3,5), (4,5), (5,5),
            // (4,6), (4,7) give (4,5).
            if (pattern.grid.Height > 1 && pattern.grid.Width > 1)
            {
                gridPosition.x = matchedPieces.GroupBy(piece => piece.x).Where(grp => grp.Count() > 1).Select(grp => grp.Key).First();
                gridPosition.y = matchedPieces.GroupBy(piece => piece.y).Where(grp => grp.Count() > 1).Select(grp => grp.Key).First();
            }
            else
            {
                // A line takes its middle cell. Example: 5 cells give index 2, and 4 cells give
                // index 2.
                gridPosition.x = matchedPieces[Mathf.FloorToInt(matchedPieces.Count / 2f)].x;
                gridPosition.y = matchedPieces[Mathf.FloorToInt(matchedPieces.Count / 2f)].y;
            }

            return gridPosition;
        }

        /// <summary>
        /// Initializes the match and pre-swap patterns.
        /// </summary>
        void InitPatterns()
        {
            // With no config passed in, the default asset is loaded. Pre-swap patterns always come
            // from Resources.
            if (_patternsConfig == null)
            {
                _patternsConfig = Resources.Load<MatchPatternsConfig>("Configs/Match3/Patterns/Patterns");
            }
            if (_patternsConfig == null)
            {
                FenleLix.LogError("MatchChecker: Patterns Config failed to load!");
            }
            foreach (MatchPattern pattern in _patternsConfig.patterns)
            {
                pattern.PrecalculateRotations();
            }

            if (_preSwapPatternsConfig == null)
            {
                _preSwapPatternsConfig = Resources.Load<MatchPatternsConfig>("Configs/Match3/Patterns/PreSwapPatterns/PreSwapPatterns");
            }
            if (_preSwapPatternsConfig == null)
            {
                FenleLix.LogError("MatchChecker: failed to load preswap patterns");
            }

            foreach (MatchPattern pattern in _preSwapPatternsConfig.patterns)
            {
                pattern.PrecalculateRotations();
            }
        }

        public void ClearObstacleSet()
        {
            _obstacleSet.Clear();
        }

        public bool isObstacle(int x, int y)
        {
            GridPosition piece = new GridPosition(x, y);
            return isObstacle(piece);
        }

        public bool isObstacle(GridPosition pos)
        {            
            return _obstacleSet.Contains(pos);
        }
    }
}
