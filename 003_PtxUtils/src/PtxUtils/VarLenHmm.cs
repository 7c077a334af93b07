using System;
using System.Collections.Generic;
using System.Linq;

namespace PtxUtils
{
	/// <summary>
	/// This class implements a varying length Hidden Markov Model, that is, the input and output
	/// don't have to be of the same length. Each output element corresponds to a certain number
	/// of input elements. The stored parameters are a, b, start, end, Nx, No, lo.
	/// a - The probabilities of a state transition
	/// b - The probabilities of making such a transition and producing a certain output.
	/// start - The probabilities of being at a start at time zero. (Constrained to sum to 1.0)
	/// end - The probabilities of being at the end at each state (when there are no more states to
	/// transition to).
	/// Nx - The number of states.
	/// No - The number of possible outputs
	///	lo - The lengths of the each input that corresponds to one output.
	/// </summary>
	public class VarLenHMM
	{
		/// <summary>Number of outputs</summary>
		private int no;
		/// <summary>Number of states</summary>
		private int nx;
		/// <summary>Input lengths of the outputs.</summary>
		private int[] lo;
		/// <summary>Prob of transition to an X state from another X state.  [from,to]</summary>
		private double[,] a;
		/// <summary>Prob of emiting e from hidden state x.  [x,e]</summary>
		private double[,] b;
		/// <summary>Prob of being the starting state with the given index.</summary>
		private double[] start;
		/// <summary>Prob of being at the final state for each state index.</summary>
		private double[] end;

		/// <summary> Initialize a new, empty instance of the VarLenHmm class
		/// </summary>
		public VarLenHMM()
		{
		}

		/// <summary> Initialize a new instance of the VarLenHmm class with the given dimensions
		/// </summary>
		public VarLenHMM(int nx, int no, int[] lo)
			: this(new double[nx, nx], new double[nx, no], lo, new double[nx], new double[nx])
		{
		}

		/// <summary> Initialize a new instance of the VarLenHmm class with the given dimensions and
		/// probabilities
		/// </summary>
		/// <param name="a">Transition probabilities</param>
		/// <param name="b">Output probabilities</param>
		/// <param name="lo">Input length of each output</param>
		/// <param name="start">Starting state probabilities</param>
		/// <param name="end">End state probabilities</param>
		public VarLenHMM(double[,] a, double[,] b, int[] lo, double[] start, double[] end)
		{
			// The state count comes from start and the output count from lo. The caller must size
			// a as [nx,nx], b as [nx,no] and end as [nx] to match.
			nx = start.Length;
			no = lo.Length;
			this.a = a;
			this.b = b;
			this.lo = lo;
			this.start = start;
			this.end = end;
		}

		public void Setup(int no, int nx, double[,] a, double[,] b, int[] lo, double[] start, double[] end)
		{
			this.no = no;
			this.nx = nx;
			this.a = a;
			this.b = b;
			this.lo = lo;
			this.start = start;
			this.end = end;
			// Unlike the constructors, Setup normalizes the given arrays in place, so the caller's
			// arrays are changed.
			NormalizeProbabilities();
		}

		/// <summary>
		/// Return a copy of this HMM. This is used to save the best one for some purpose at
		/// some iteration.
		/// </summary>
		/// <returns></returns>
		public VarLenHMM Clone()
		{
			return new VarLenHMM((double[,])a.Clone(), (double[,])b.Clone(), (int[])Lo.Clone(),
				(double[])start.Clone(), (double[])end.Clone());
		}

		/// <summary>Gets the A matrix containing transition probabilites</summary>
		public double[,] A { get { return a; }}

		/// <summary>Gets the B matrix containing emission probabilities</summary>
		public double[,] B { get { return b; }}

		/// <summary>Gets the array containing starting state probabilities</summary>
		public double[] Start { get { return start; }}

		/// <summary>Gets the array containing ending state probabilities</summary>
		public double[] End { get { return end; }}

		/// <summary>Gets number of states</summary>
		public int Nx { get { return nx; }}

		/// <summary>Gets number of possible output values</summary>
		public int No { get { return no; }}

		/// <summary>Gets the array containing number of input symbols associated with an
		/// emission symbol.  The indices are the emission symbols.
		/// </summary>
		public int[] Lo { get { return lo; }}

		/// <summary> Train the current network using the given inputs and outputs
		/// </summary>
		/// <param name="obsss">'i' array of observed input sequences. The i indexes the examples and
		/// the array acts as a classifying type.</param>
		/// <param name="obses">'i' array of observed output sequences.</param>
		public void Train(List<int[][]> obsss, List<int[][]> obses)
		{
			// Expected counts are gathered from every example pair against the current parameters,
			// and then everything is replaced at once. This is one Baum-Welch step. Lo and the
			// dimensions are left as they are.
			var trainer = new VarLenHMMTrainer(Nx, No, Lo);
			for (var i = 0; i < obsss.Count; ++i)
				trainer.Train(this, obsss[i], obses[i]);

			var result = trainer.ResultHMM();
			start = result.Start;
			a = result.A;
			b = result.B;
			end = result.End;
		}

		/// <summary>
		/// Given an output sequence, find the most likely state sequence to generate that output
		/// sequence.
		/// This is used after all training on the model has finished and it is being used to identify
		/// output sequences.
		/// </summary>
		/// <param name="obse">Output sequence</param>
		/// <param name="states">[out] State sequence</param>
		/// <param name="outputs">[out] Output symbol for each state</param>
		/// <returns>Probability of the best path</returns>
		public double FindBestSeq(int[][] obse, out int[] states, out int[] outputs)
		{
			var length = obse.Length;
			var pr = new double[Nx,length];
			var prb = new double[Nx,length];
			var lb = new int[Nx,length];
			var ls = new int[Nx,length];
			for (var i = 0; i < Nx; ++i)
				pr[i,0] = start[i];

			for (var i = 0; i < length; ++i)
			{
				for (var j = 0; j < Nx; ++j)
				{
					var max = 0.0;
					var maxbr = -1;
					for (var k = 0; k < obse[i].Length; ++k)
					{
						var n = obse[i][k];
						// An output n that spans Lo[n] inputs ending at time i starts at i - Lo[n]
						// + 1. Time here counts positions in obse. An output longer than the
						// prefix so far gives a negative index and throws.
						var next = b[j,n] * pr[j,i - Lo[n] + 1];
						if (i == length - 1)
							next = next * end[j];

						// maxbr == -1 forces the first candidate to be taken even if its
						// probability is 0. If obse[i] is empty, the slot keeps -1, and
						// backtracking through it fails.
						if (maxbr == -1 || next > max)
						{
							maxbr = n;
							max = next;
						}
					}
					lb[j,i] = maxbr;
					prb[j,i] = max;
				}
				if (i >= length - 1)
					continue;

				// This chooses the best predecessor for each state going into time i + 1. The
				// previous score is prb, which already includes the emission ending at i.
				for (var j = 0; j < Nx; ++j)
				{
					var max = 0.0;
					var x = -1;
					for (var k = 0; k < Nx; ++k)
					{
						var next = prb[k,i] * a[k,j];
						if (x == -1 || next > max)
						{
							x = k;
							max = next;
						}
					}
					ls[j,i] = x;
					pr[j,i + 1] = max;
				}
			}
			var maxp = 0.0;
			var maxbi = -1;
			for (var i = 0; i < Nx; ++i)
			{
				var next = prb[i, length - 1];
				if (maxbi == -1 || next > maxp)
				{
					maxbi = i;
					maxp = next;
				}
			}

			var seqbest = new List<int>();
			var obsbest = new List<int>();
			var idx = maxbi;
			var o = length - 1;
			while (o >= 0)
			{
				seqbest.Add(idx);
				obsbest.Add(lb[idx,o]);
				// This steps back over the whole input span covered by the chosen output. The
				// state at the new time o is the predecessor recorded at that time.
				o -= Lo[lb[idx,o]];
				if (o >= 0)
					idx = ls[idx,o];
			}
			seqbest.Reverse();
			obsbest.Reverse();
			states = seqbest.ToArray();
			outputs = obsbest.ToArray();
			return maxp;
		}

		/// <summary> Calculate and return the probability of observing the entire given input sequence.
		/// </summary>
		public double CalcProb(int[][] obss)
		{
			// First, compute the probabilities of all the suffixes. (Backwards step)
			double[,] bck;
			// bckp[x,0] is the probability of all the input given that the model starts in x,
			// before it emits.
			double[,] bckp;
			Backward(obss, out bck, out bckp);

			// Multiply this with start and get the total probability of the input sequence.
			return Enumerable.Range(0, Nx).Select(x => bckp[x,0] * start[x]).Sum();
		}

		/// <summary>
		/// Compute the probabilities of all prefixes of the given input sequence.
		///	fwd(x,t) is generally the probability of the partial input obs[0..t] holding and
		///	we are in state x at time t.
		///	fwdp(x,t) is the probability that we are in state x at time t given that we haven't
		/// made the transition to x yet.
		/// </summary>
		public void Forward(int[][] obse, out double[,] fwd, out double[,] fwdp)
		{
			fwd = new double[Nx, obse.Length];
			fwdp = new double[Nx, obse.Length];
			for (var time = 0; time < obse.Length; ++time)
			{
				if (time == 0)
				{
					for (var x = 0; x < Nx; ++x)
						fwdp[x,0] = start[x];
				}
				else
				{
					// Each hidden state depends on the previous ones.
					for (var x = 0; x < Nx; ++x)
					{
						fwdp[x,time] = 0.0;
						for (var xp = 0; xp < Nx; ++xp)
							fwdp[x,time] += a[xp,x] * fwd[xp,time - 1];
					}
				}
				// Each output depends on the state Lo[o] positions back.
				for (var x = 0; x < Nx; ++x)
				{
					fwd[x,time] = 0.0;
					for (var j = 0; j < obse[time].Length; ++j)
					{
						var o = obse[time][j];
						// Like FindBestSeq, this looks back Lo[o] - 1 steps, so at early times a
						// long output makes the index negative.
						fwd[x,time] += fwdp[x,time - Lo[o] + 1] * b[x,o];
					}
				}
			}
		}

		/// <summary>
		/// Compute the probabilities of all suffixes of the given input sequence.
		/// bck(x,t) is generally the probability of the partial input obs[t...] holding and we are
		/// in state x at time t-1.
		/// bckp(x,t) is the probability that we are in state x at time t given that we haven't made
		/// the transition to x yet.
		/// </summary>
		public void Backward(int[][] obss, out double[,] bck, out double[,] bckp)
		{
			bck = new double[Nx, obss.Length];
			bckp = new double[Nx, obss.Length];
			for (var time = obss.Length - 1; time >= 0 ; --time)
			{
				if (time == obss.Length - 1)
				{
					for (var x = 0; x < Nx; ++x)
						bck[x,time] = end[x];
				}
				else
				{
					for (var x = 0; x < Nx; ++x)
					{
						bck[x,time] = 0.0;
						for (var xn = 0; xn < Nx; ++xn)
							bck[x,time] += a[x,xn] * bckp[xn,time + 1];
					}
				}
				for (var x = 0; x < Nx; ++x)
				{
					bckp[x,time] = 0.0;
					for (var j = 0; j < obss[time].Length; ++j)
					{
						var o = obss[time][j];
						// This mirrors Forward and looks ahead Lo[o] - 1 steps. At the last time
						// any output with Lo greater than 1 indexes past the end.
						bckp[x, time] += bck[x, time + Lo[o] - 1] * b[x, o];
					}
				}
			}
		}

		/// <summary> Generate an output sequence according to the learned parameters.
		/// </summary>
		/// <returns>Sequence of output symbols</returns>
		public IEnumerable<int> GenerateOutput()
		{
			foreach (var state in GenerateStateSeq())
				yield return PickRandom(Enumerable.Range(0, No).Select(i => b[state,i]).ToArray());
		}

		/// <summary> Generate a state sequence according to the learned parameters.
		/// </summary>
		/// <returns>Sequence of state indices</returns>
		public IEnumerable<int> GenerateStateSeq()
		{
			// The end probability is added as an extra last choice, index Nx. Picking it gives
			// state == Nx, which stops the loop, so the sequence length is random.
			for (var state = PickRandom(start); state < Nx; state =
				PickRandom(Enumerable.Range(0, Nx).Select(j => a[state, j]).Concat(
				new[] { end[state] }).ToArray()))
				yield return state;
		}

		/// <summary> Helper method to randomly pick a state based on the passed-in probability
		/// distribution.
		/// </summary>
		public int PickRandom(IEnumerable<double> probs)
		{
			// The entries of probs are summed cumulatively until they reach a uniform draw in
			// [0,1). If rounding leaves the total below the draw, the last index is returned. An
			// empty sequence returns -1.
			var prob = rand.NextDouble();
			var sum = 0.0;
			var j = 0;
			foreach (var i in probs)
			{
				sum += i;
				if (sum >= prob)
					return j;
				++j;
			}
			return j - 1;
		}

		/// <summary> Create a random HMM.
		/// </summary>
		/// <param name="states">Number of  states</param>
		/// <param name="outputs">Number of outputs</param>
		/// <returns>A new HMM with random parameters</returns>
		public static VarLenHMM CreateRandomHMM(int states, int outputs)
		{
			var a = new double[states, states];
			var b = new double[states, outputs];
			var start = new double[states];
			var end = new double[states];
			var lens = new int[outputs];
			for (var state = 0; state < states; ++state)
			{
				for (var j = 0; j < states; ++j)
					a[state,j] = rand.NextDouble() * 0.4 + 0.3;
				for (var j = 0; j < outputs; ++j)
					b[state,j] = rand.NextDouble() * 0.4 + 0.3;
				start[state] = rand.NextDouble() * 0.4 + 0.3;
				end[state] = rand.NextDouble() * 0.4 + 0.3;
			}
			// Random models give every output length 1, which makes this an ordinary HMM.
			for (var o = 0; o < outputs; ++o)
				lens[o] = 1;

			var chmm = new VarLenHMM();
			chmm.Setup(outputs, states, a, b, lens, start, end);
			return chmm;
		}

		/// <summary>
		/// Normalize the co-occurance frequencies in order to compute probabilities
		/// Each state needs to have each possible transition out of it (probabilities sum to 1)
		/// and include the probability of entering the state at the beginning or end of the run.
		/// </summary>
		public void NormalizeProbabilities()
		{
			for (var i = 0; i < Nx; ++i)
			{
				var tot = 0.0;
				for (var j = 0; j < Nx; ++j)
					tot += a[i, j];

				// end is part of each state's outgoing mass, so each row of a plus end sums to 1.
				// This is what lets GenerateStateSeq treat end as one more choice.
				tot += end[i];
				// A row that sums to zero is left as all zeros rather than dividing by zero.
				if (tot > 0.0)
				{
					for (var j = 0; j < Nx; ++j)
						a[i, j] /= tot;
					end[i] /= tot;
				}
				tot = 0.0;
				for (var j = 0; j < No; ++j)
					tot += b[i, j];

				if (tot <= 0.0)
					continue;

				for (var j = 0; j < No; ++j)
					b[i, j] /= tot;
			}
			var inittot = 0.0;
			for (var i = 0; i < Nx; ++i)
				inittot += start[i];

			// There is no zero guard here. If start is all zeros, the division gives NaN.
			for (var i = 0; i < Nx; ++i)
				start[i] /= inittot;
		}

		private static Random rand = new Random();
	}

	/// <summary>
	/// This class is used to train an probabilistic network.
	/// </summary>
	public class VarLenHMMTrainer
	{
		/// <summary>Number of states</summary>
		private int nx;
		/// <summary>Number of possible output values</summary>
		private int no;
		/// <summary>Prob of transition to an X state from another X state.  [from,to]</summary>
		private double[,] na;
		/// <summary>Prob of emiting e from hidden state x.  [x,e]</summary>
		private double[,] nb;
		/// <summary>Prob of being the starting state with the given index.</summary>
		private double[] nstart;
		/// <summary>Prob of being at the final state for each state index.</summary>
		private double[] nend;
		/// <summary>Total expected occupancy of each state.</summary>
		private double[] statetot;
		/// <summary>Number of training sequences observed.</summary>
		private double numobs;
		/// <summary>Number of input states associated with each output, indexed by output</summary>
		private readonly int[] lo;

		/// <summary>
		/// Create a trainer for a HMM with the given dimensions.
		/// </summary>
		/// <param name="nx">number of states</param>
		/// <param name="no">number of possible output values</param>
		/// <param name="lo">number of inputs per output</param>
		public VarLenHMMTrainer(int nx, int no, int[] lo)
		{
			this.nx = nx;
			this.no = no;
			na = new double[nx,nx];
			nb = new double[nx,no];
			nstart = new double[nx];
			nend = new double[nx];
			statetot = new double[nx];
			this.lo = lo;
		}

		/// <summary>
		/// Train on a single input/output pair
		/// The forward-backward algorithm works like this. The forward probability associated with
		/// each node is the probability that that state holds given the prefix at that point. The
		/// backward probability is that probability given the following part of the string. To
		/// compute one of these numbers it's a simple sum of the associated numbers of the next
		/// states.
		/// </summary>
		/// <param name="hmm">HMM to be trained</param>
		/// <param name="obss">Input values</param>
		/// <param name="obse">Output values</param>
		/// <returns>true if the update succeeded; false if the given sequence
		/// can't be produced by the network.</returns>
		public bool Train(VarLenHMM hmm, int[][] obss, int[][] obse)
		{
			// Forward is run over obse and Backward over obss, so both must have the same length.
			// The emission counts use obss.
			var len = obss.Length;
			// Calculate prefix and suffix probabilities.
			// Forward(x,t) is the probability that we were in state x at time t on the same path as obs[0...t - 1]
			double[,] fwd;
			double[,] fwdp;
			hmm.Forward(obse, out fwd, out fwdp);
			double[,] bck;
			double[,] bckp;
			hmm.Backward(obss, out bck, out bckp);

			// prob is the probability that this sequence of outputs would be produced.
			var prob = 0.0;
			for (var i = 0; i < nx; ++i)
				prob += bckp[i, 0] * hmm.Start[i];

			// A sequence the model cannot produce is skipped entirely. numobs is not incremented,
			// so it does not dilute start.
			if (prob == 0.0)
				return false;

			// Add to the starting and ending states' probabilities.
			for (var i = 0; i < nx; ++i)
			{
				nstart[i] += fwdp[i,0] * bckp[i,0] / prob;
				nend[i] += fwd[i,len - 1] * bck[i,len - 1] / prob;
			}
			// Increment all the probabilities to be used in making the matrices.
			for (var i = 0; i < nx; ++i)
			{
				// This is the expected time spent in state i over the whole sequence. It becomes
				// the denominator for state i's transition, emission and end estimates.
				var iOutputProb = 0.0; // total prob of ending at state i
				for (var t = 0; t < len; ++t)
					iOutputProb += fwdp[i,t] * bckp[i,t];

				iOutputProb /= prob;
				for (var j = 1; j < len; ++j)
				{
					for (var k = 0; k < nx; ++k)
						na[i,k] += fwd[i,j - 1] * hmm.A[i,k] * bckp[k,j] / prob;
				}

				for (var j = 0; j < len; ++j)
				{
					for (var k = 0; k < obss[j].Length; ++k)
					{
						var o = obss[j][k];
						nb[i,o] += fwdp[i,j] * hmm.B[i,o] * bck[i,j + lo[o] - 1] / prob;
					}
				}
				statetot[i] += iOutputProb;
			}
			numobs += 1.0;
			return true;
		}

		/// <summary>
		/// Get the results of the trainer.
		/// </summary>
		/// <returns></returns>
		public VarLenHMM ResultHMM()
		{
			var start = new double[nx];
			var na = new double[nx,nx];
			var nb = new double[nx,no];
			var end = new double[nx];
			for (var i = 0; i < nx; ++i)
			{
				start[i] = nstart[i] / numobs;
				// A state never visited keeps zero rows rather than dividing by zero. start is
				// divided by numobs, so if no example was accepted it becomes NaN.
				if (statetot[i] != 0.0)
				{
					for (var j = 0; j < nx; ++j)
						na[i, j] = this.na[i, j] / statetot[i];
					for (var j = 0; j < no; ++j)
						nb[i, j] = this.nb[i, j] / statetot[i];
					end[i] = nend[i] / statetot[i];
				}
			}
			return new VarLenHMM(na, nb, lo, start, end);
		}
	}
}
