namespace GameLib {
    /// <summary>
    /// Tallies events per bucket, allocating more buckets when it exceeds the maximum.
    /// </summary>
    public class TimeBucketTotaller {

        /// <summary>
        /// Bucket i totals frames i*_framesPerBucket up to (i+1)*_framesPerBucket - 1, counted from
        /// _startFrame.
        /// </summary>
        int[] _arr;
        int _startFrame;
        int _framesPerBucket = 1;

        /// <summary>
        /// Create a TimeBucketTotaller using a maximum number of buckets.
        /// </summary>
        /// <param name="maxBuckets">The maximum allowup buckets to maintain</param>
        /// <param name="startFrame">The frame offset relative to 0</param>
        public TimeBucketTotaller(int maxBuckets, int startFrame = 0) {
            _arr = new int[maxBuckets];
            _startFrame = startFrame;
        }

        /// <summary>
        /// Adds an event to one of the buckets.
        /// </summary>
        /// <param name="frame">The frame number corresponding to the tally.</param>
        /// <param name="amount">The nubmer by which to increment tallies.</param>
        public void AddEvent(int frame, int amount = 1) {
            // Frames must not precede _startFrame. A negative offset gives a negative index and
            // throws.
            frame -= _startFrame;
            EnsureBucketsNormalized(frame);
            _arr[frame / _framesPerBucket] += amount;
        }

        void EnsureBucketsNormalized(int maxFrame) {
            // This doubles the bucket width and merges neighbouring pairs until the frame fits.
            // For example, with 4 one-frame buckets [a,b,c,d], frame 5 gives [a+b, c+d, 0, 0]
            // covering frames 0-7.
            while (maxFrame >= _arr.Length * _framesPerBucket) {
                _framesPerBucket *= 2;
                int iter = 0;
                for (iter = 0; iter < (_arr.Length + 1) / 2; ++iter) {
                    _arr[iter] = _arr[iter * 2];
                    if (iter * 2 + 1 < _arr.Length) {
                        _arr[iter] += _arr[iter * 2 + 1];
                    }
                }
                for (; iter < _arr.Length; ++iter) {
                    _arr[iter] = 0;
                }
            }
        }

        /// <summary>
        /// Retrieves the history of buckets up to a specific frame.
        /// </summary>
        /// <param name="frame">The maximum frame.</param>
        /// <returns>An array of totals</returns>
        public int[] GetHistory(int frame) {
            int bucketSize;
            return GetHistory(frame, out bucketSize);
        }

        /// <summary>
        /// Retrieves the history of buckets up to a specific frame along with the bucket size.
        /// </summary>
        /// <param name="frame">The maximum frame.</param>
        /// <param name="bucketSize">Outputs the bucket size.</param>
        /// <returns>An array of totals</returns>
        public int[] GetHistory(int frame, out int bucketSize) {
            frame -= _startFrame;
            EnsureBucketsNormalized(frame);
            // Only buckets that end before the frame are returned. For example, with width 2,
            // frame 7 returns 3 buckets covering frames 0-5. The call may widen the stored buckets
            // first.
            int maxBucket = frame / _framesPerBucket;
            int[] arr = new int[maxBucket];
            for (int i = 0; i < maxBucket; ++i) {
                arr[i] = _arr[i];
            }
            bucketSize = _framesPerBucket;
            return arr;
        }
    }
}
