using System;
using System.Runtime.Serialization;

namespace SolleTix.Engine
{
	/// <summary>
	/// SIGMA = sqrt(<(S-<S>)^2>)
	/// S = CUR + GAUSS(SIGMA)
	/// </summary>
	/// 
	
	[Serializable]
	internal abstract class NoiseSource: ISerializable
	{
		#region Static data
		/// <summary>
		/// One generator is shared by every noise source, and Reset swaps it for all of them at
		/// once. System.Random is not thread-safe, so draws must not run on several threads
		/// together.
		/// </summary>
		protected static Random _UniformSource=new System.Random();
		#endregion

		#region Default constructor
		public NoiseSource()
		{
		}
		#endregion

		#region Serialization
		public NoiseSource(SerializationInfo info, StreamingContext context) 
		{
		}

		/// <summary>
		/// Nothing is written, so a deserialized source keeps only its concrete type.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}
		#endregion
		#region Operator
		/// <summary>
		/// When deriving from this object, override this method to return the next
		/// number
		/// </summary>
		public abstract double Next
		{
			get;
		}
		#endregion
		#region External functions
		/// <summary>
		/// Sources are equal by concrete type alone; compare must not be null.
		/// </summary>
		public virtual bool IsEqualTo(NoiseSource compare)
		{
			if (this.GetType()==compare.GetType())
				return true;
			return false;
		}
		/// <summary>
		/// Reset the seed of random generator to the given value
		/// </summary>
		/// <param name="seed">input random seed</param>
		public static void Reset(int seed)
		{
			_UniformSource=new Random(seed);
		}		
		#endregion
	}

	[Serializable]
	internal class Noise_Gaussian: NoiseSource
	{
		private int _nItr=12;
		public Noise_Gaussian()
		{
		}
		public Noise_Gaussian(SerializationInfo info, StreamingContext context): base(info, context)
		{}
		public override double Next
		{
			get
			{
				double val=0.0;
				// Twelve uniforms in [0,1) have mean 6 and variance 12 x 1/12 = 1. Subtracting 6
				// gives an approximately standard normal value, bounded to [-6, 6).
				for (int i=0;i<_nItr;i++)
				{
					val=val+_UniformSource.NextDouble();
				}
				val-=_nItr/2.0;
				return val;
			}
		}
	}

	[Serializable]
	internal class Noise_Uniform: NoiseSource
	{
		public Noise_Uniform()
		{
		}
		public Noise_Uniform(SerializationInfo info, StreamingContext context): base(info, context)
		{}
		public override double Next
		{
			get
			{
				// Maps [0,1) onto [-1,1).
				return (_UniformSource.NextDouble()-0.5)*2.0;
			}
		}
	}

}
