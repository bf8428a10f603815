using System;

namespace ShuffleBowling.Game
{
    /// <summary>
    /// One frame of a bowling line, linked to its neighbours so bonus balls can be read from later
    /// frames. A ball value of -1 means not yet thrown.
    /// </summary>
    public class BowlingFrame
    {
        public int[] Balls { get; protected set; }
        public int Index;

        public BowlingFrame NextFrame;
        public BowlingFrame PreviousFrame;

        // Frame score total, which includes the frame before it
        public int Total
        {
            get
            {
                if (PreviousFrame != null)
                {
                    // Recursive: the running total walks back through every earlier frame. An
                    // unfinished frame, this one or an earlier one, holds the total back at -1.
                    int previousTotal = PreviousFrame.Total;
                    if (previousTotal < 0 || FrameTotal < 0)
                    {
                        return -1;
                    }
                    return previousTotal + FrameTotal;
                }

                return FrameTotal;
            }
        }

        // Frame score total.
        // Takes strikes & spares into account and only returns a value if the
        // bonus balls needed for the calculation are available.
        public int FrameTotal
        {
            get
            {
                // -1 means the frame is not finished yet and we cannot calculate the total yet
                if (!IsComplete)
                {
                    return -1;
                }
                
                int sum = 0;
                // Stays true only if no ball has a score, and then the frame reports -1.
                bool allNegative = true;
                // Calculate the sum of the simple frame first ignoring any spares/strikes first.
                for(int j=0; j<Balls.Length; j++)
                {
                    if(Balls[j] >= 0)
                    {
                        allNegative = false;
                        sum += Balls[j];
                    }
                }

                // Calculate the frame interactions
                if (Balls.Length == 2)
                {
                    // Include the bonus balls needed for a Spare or a Strike.
                    // This should always end up being 10 points (since it is the difference of the spare/strike).
                    // We are doing the math explicitly just in case.
                    if (IsSpare || IsStrike)
                    {
                        // Bonus balls come from later frames. A -1 here means they have not been
                        // thrown yet, so the total is held back.
                        int nextBall1 = GetNextBall(0);

                        // the next ball is not present yet
                        if(nextBall1 < 0)
                        {
                            return -1;
                        }

                        sum += nextBall1;
                    }

                    // Strike bonus (100% bonus score or an extra frame)
                    if (IsStrike)
                    {
                        int nextBall2 = GetNextBall(1);

                        // the next ball is not present yet
                        if(nextBall2 < 0)
                        {
                            return -1;
                        }

                        sum += nextBall2;
                    }
                }

                if (!allNegative)
                {
                    return sum;
                }

                return -1;
            }
        }

        public bool IsSpare
        {
            get {
                // Reads Balls[1] directly, so the frame needs at least two slots. An unthrown
                // first ball (-1) cannot make a spare, because 10 would need 11 pins on the second
                // ball.
                return Balls[0] != 10 && (Balls[0]+Balls[1]) == 10;
            }
        }

        public bool IsStrike
        {
            get
            {
                return Balls[0] == 10;
            }
        }

        public bool IsComplete
        {
            get
            {
                // Strikes and spares are always complete.
                if ((IsStrike || IsSpare) && Balls.Length == 2)
                {
                    return true;
                }
                // If the 3rd ball has a score, then it is complete.
                else if (Balls.Length > 2 && Balls[0] >= 0 && Balls[1] >= 0 && !IsStrike && !IsSpare)
                {
                    return true;
                }
                else
                {
                    // Frame is complete iff all of its balls have been set.
                    for(int j=0; j<Balls.Length; j++)
                    {
                        if (Balls[j] == -1)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
        }
        
        public BowlingFrame(int num_balls)
        {
            Balls = new int[num_balls];
            Reset();
        }

        public void Reset()
        {
            for (int j = 0; j < Balls.Length; j++)
            {
                // Initially, all the balls must be set to 'negative' to indicate
                // an uninitialized ball. We must include the bonus balls as well,
                // to make sure that it is still possible to have a frame without
                // strikes or spares.
                Balls[j] = j > 2 ? 0 : -1;
            }
        }

        /// <summary>
        /// Fills the first unthrown slot. Returns false when every slot already has a score, so a
        /// caller can tell the frame is full.
        /// </summary>
        public bool AddScore(int score)
        {
            for (int j = 0;j<Balls.Length;j++)
            {
                if(Balls[j] < 0)
                {
                    Balls[j] = score;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// offset 0 is the first ball after this frame and 1 the second. A strike of 10 in the next
        /// frame gives 10 for offset 0, and the search moves on for offset 1.
        /// </summary>
        public int GetNextBall(int offset)
        {
            BowlingFrame next = NextFrame;
            if (next == null)
            {
                return -1;
            }

            for (int j = 0; j < next.Balls.Length; j++)
            {
                // If we have not reached the end balls, then continue advancing
                if (next.Balls[j] < 0)
                {
                    // An unthrown ball in the next frame skips the rest of that frame and searches
                    // the frames after it with the same offset.
                    return next.GetNextBall(offset);
                }
                // If we have reached the end, count down the offset
                else
                {
                    if(offset == 0)
                    {
                        return next.Balls[j];
                    }

                    offset--;
                }
            }

            return next.GetNextBall(offset);
        }

        public override string ToString()
        {
            return Balls[0] + ":" + Balls[1] + "  = " + Total;
        }
    }
}
