/*
 * Runs oscilloscope captures on a device through IOscilloScopeClient register reads and writes,
 * each aimed at the axis held in CurrentDataAxis. Sample first writes channel function codes, the
 * sample interval and the trigger settings into fixed registers, then starts one background task
 * for the chosen mode: SingelSample waits for a state bit and reads a captured frame in packages,
 * MutilSample polls live channel registers, and HighPercisionScopeMutilSample follows a
 * device-side count of buffered registers. Decoded values reach IOscilloScopeHost through
 * AddPoints or AddPoint. The m_ fields carry frame sizes from InitPackageLength to
 * HighPercisionScopeMutilSample, so the former must run first. sampleTask keeps a second Sample
 * from starting while one is running, and Wait blocks on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MotionStudio.OscilloScope.Common;
using MotionStudio.OscilloScope.Model;
using System.Collections.Concurrent;

namespace MotionStudio.OscilloScope
{
	public class OscilloScopeInternal : IDisposable
	{
		private readonly DriverInfo driverInfo;
		private readonly IOscilloScopeClient client;
		/// <summary>
		/// Copied from driverInfo at construction; driverSeriesCode picks the package size in
		/// SingelSample and singleFrameSampleInterval scales its trigger wait timeout.
		/// </summary>
		private int driverSeriesCode;
		private int supportAnalogChannelCount;
		private int supportDigitalChannelCount;
		private double singleFrameSampleInterval;

		/// <summary>
		/// 采样工作线程
		/// </summary>
		private Task sampleTask;

		public OscilloScopeInternal(DriverInfo driverInfo, IOscilloScopeClient client)
		{
			// driverInfo is required and read at once; client is stored as given and every
			// register access below goes through it.
			if (driverInfo == null)
			{
				throw new ArgumentNullException("driverInfo");
			}
			this.driverInfo = driverInfo;
			this.client = client;
			this.supportAnalogChannelCount = driverInfo.SupportAnalogChannelCount;
			this.supportDigitalChannelCount = driverInfo.SupportDigitalChannelCount;
			this.singleFrameSampleInterval = driverInfo.SingleSamplingRate;
			this.driverSeriesCode = driverInfo.DriverCode;
		}

		public IOscilloScopeClient Client
		{
			get { return client; }
		}

		#region 连续采样变量
		// 每个数据寄存器地址对应的数据点位数(AD+开关=32位,仅AD=16位,分轴) 
		int m_iRegLengthPerPoint = 0;
		// 每个采样大数据帧对应的数据点数
		int m_iPointCountPerGiantFrame = 0;
		// 每个采样大数据帧对应的数据寄存器数
		int m_iRegLengthPerGiantFrame = 0;
		// 已读取的数据寄存器数总和
		uint m_uReadRegTotal = 0;
		// 一圈完整的数据帧数
		int m_iScopeFrameTotal = 0;
		/// <summary>
		/// Cleared at each configuration download and set by SingelSample or InitPackageLength when
		/// any digital channel has a nonzero function code; when set, each sample point carries one
		/// extra 16-bit word holding all digital bits.
		/// </summary>
		private bool _enableDigitalChannel;

		#endregion

		/// <summary>
		/// Passed with every client call below, so it must be set before touching registers that
		/// belong to another axis.
		/// </summary>
		public int CurrentDataAxis { get { return _currentAxis; } set { _currentAxis = value; } }
		private int _currentAxis = 0;

		public ushort ReadUInt16(ushort addr)
		{
			return this.client.ReadAddressValue(addr, this.CurrentDataAxis);
		}

		public uint ReadUInt32(ushort addr)
		{
			return this.client.ReadAddressValue32Bit(addr, this.CurrentDataAxis);
		}

		/// <summary>
		/// len counts 16-bit registers; callers treat the returned value as a byte count and accept
		/// a read only when it equals len * 2.
		/// </summary>
		public uint Read(ushort addr, int len, byte[] buffer)
		{
			return this.client.ReadDataBlock(addr, len, buffer, this.CurrentDataAxis);
		}

		/// <summary>
		/// Both counts are in registers; callers use this to write a 32-bit read position and read
		/// the data behind it in one exchange.
		/// </summary>
		public uint WriteAndRead(ushort writeAddress, int writeAddressCount, byte[] writeBuffer, ushort readAddress, int readAddressCount, byte[] readBuffer)
		{
			return this.client.WriteAndReadDataBlock(writeAddress, writeAddressCount, writeBuffer, readAddress, readAddressCount, readBuffer, this.CurrentDataAxis);
		}

		public void WriteUInt16(ushort addr, ushort data)
		{
			this.client.WriteAddressValue(addr, data, this.CurrentDataAxis);
		}

		public void WriteUInt32(ushort addr, uint data)
		{
			this.client.WriteAddressValue32Bit(addr, data, this.CurrentDataAxis);
		}

		/// <summary>
		/// 设置模拟量功能码
		/// </summary>
		/// <param name="channel"></param>
		public void SetChannel(AnalogChannelViewModel channel)
		{
			// View models number channels and axes from 1, so both are shifted to 0-based here.
			SetChannle(channel.Index - 1, channel.SelectedChannelFunction.Number, channel.Is32Bit, channel.CurrentAxis - 1);
		}

		public void SetChannle(int channelIndex, ushort functionCode, bool is32Bit, int axisIndex)
		{
			// A channelIndex at or above the analog channel count, or an axisIndex outside 0 to
			// that count minus one, returns without writing.
			if (channelIndex >= this.supportAnalogChannelCount)
			{
				return;
			}
			if (axisIndex < 0 || axisIndex >= this.supportAnalogChannelCount)
			{
				return;
			}
			// Comparison binds tighter than &, so a nonzero 32-bit code gets bit 15 set; the
			// 0-based axis is then added in steps of 4096. Example: code 5, 32-bit, axis 1 gives
			// 0x8005 + 0x1000 = 0x9005.
			ushort channelFunctionCode = functionCode > 0 & is32Bit ? (ushort)(functionCode | 0x8000) : functionCode;
			channelFunctionCode += (ushort)(axisIndex * 4096);
			ushort channelAddress = GetChannelAddress(channelIndex);
			this.WriteUInt16(channelAddress, channelFunctionCode);
		}

		/// <summary>
		/// 设置开关量功能码
		/// </summary>
		/// <param name="channel"></param>
		public void SetChannel(DigitalChannelViewModel channel)
		{
			// Keeps the low 12 bits of the function number and puts the 0-based axis, masked to 3
			// bits, in bits 12 to 14. Example: number 3 on CurrentAxis 2 gives 0x1003.
			ushort channelFunctionCode = (ushort)(channel.SelectedChannelFunction.Number & 0xFFF | (((channel.CurrentAxis - 1) & 0x7) << 12));
			// Uses the 1-based Index directly, so Index 1 writes register 40544.
			ushort channelAddress = (ushort)(channel.Index + 40543);
			this.WriteUInt16(channelAddress, channelFunctionCode);
		}

		/// <summary>
		/// 获取通道大小寄存器值
		/// </summary>
		/// <param name="channelIndex"></param>
		/// <returns></returns>
		private ushort GetChannelAddress(int channelIndex)
		{
			// Channels 0 to 3 map to 40448 to 40451; from channel 4 the block restarts at 40469,
			// so channel 5 maps to 40470.
			return (ushort)(channelIndex < 4 ? 40448 + channelIndex : 40469 + channelIndex - 4);
		}

		/// <summary>
		/// 设置采样间隔
		/// </summary>
		/// <param name="interval">以毫秒为单位</param>
		public void SetSampleInterval(double interval)
		{
			// Writes the interval scaled by 1000 and divided by SingleSamplingRate; e.g. 1 ms with
			// a rate value of 125 writes 8. Convert.ToUInt16 rounds to the nearest integer and
			// throws OverflowException above 65535.
			this.WriteUInt16(40475, Convert.ToUInt16(interval * 1000 / driverInfo.SingleSamplingRate));
		}

		/// <summary>
		/// 下载采样配置
		/// </summary>
		/// <param name="analogChannels"></param>
		/// <param name="digitalChannels"></param>
		/// <param name="trigger"></param>
		/// <param name="sample"></param>
		public void DownloadSampleConfig(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, TriggerViewModel trigger, SampleViewModel sample)
		{
			// Writes the same channel, interval and trigger settings as the first part of Sample,
			// but starts no sampling and does not check the connection.
			byte triggerMode;
			byte triggerChannelType;
			//下载轴号＋通道功能代码
			foreach (var item in analogChannels)
			{
				this.SetChannel(item);
			}
			foreach (var item in digitalChannels)
			{
				this.SetChannel(item);
			}
			this._enableDigitalChannel = false;
			//设置采样频率
			SetSampleInterval(sample.SelectedSampleRating);
			// A first trigger source below ChannelTriggerSource means trigger immediately.
			// Otherwise the second source picks the channel: values below 512 are analog channel
			// numbers, 512 and up are digital channels offset by 512, so 515 selects digital
			// channel 3.
			if (trigger.SelectedTriggerSource0.Value < TriggerViewModel.ChannelTriggerSource.Value)
			{
				triggerMode = (byte)TriggerModeEnum.Immediately;
				triggerChannelType = (byte)trigger.SelectedTriggerSource1.Value;
			}
			else if (trigger.SelectedTriggerSource1.Value < 512)
			{
				triggerMode = (byte)TriggerModeEnum.AnalogChannel;
				triggerChannelType = (byte)trigger.SelectedTriggerSource1.Value;
			}
			else
			{
				triggerMode = (byte)TriggerModeEnum.DigitalChannel;
				triggerChannelType = (byte)(trigger.SelectedTriggerSource1.Value - 512);
			}
			// The SelectedTriggerMode value fills the low 4 bits and the first source minus one
			// the upper bits; this byte becomes the high byte of register 40453, whose low byte
			// holds the channel in bits 0 to 5 and the trigger mode in bits 6 and 7.
			byte triggerType = (byte)((trigger.SelectedTriggerMode.Value & 0xF) | ((trigger.SelectedTriggerSource0.Value - 1) << 4));
			//下载触发配置
			WriteUInt16(40453, (ushort)(triggerType << 8 | (triggerChannelType & 0x3F) | (byte)(triggerMode << 6)));
			//下载触发值
			WriteUInt16(40478, (ushort)(trigger.TriggerThreshold >> 16));
			// The threshold spans two registers: its upper 16 bits went to 40478 above and its
			// lower 16 bits go here, so 0x00012345 writes 0x0001 then 0x2345.
			WriteUInt16(40479, (ushort)trigger.TriggerThreshold);
			//下载触发位置
			if (driverInfo.SupportPositionTrigger)
			{
				WriteUInt16(40560, trigger.Position);
			}
		}

		public void Sample(IOscilloScopeHost scopeHost, IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, TriggerViewModel trigger, SampleViewModel sample, IProgress<double> progress, CancellationToken cancellationToken)
		{
			// Returns without notice when the client is disconnected or an earlier task, including
			// its closing continuation, has not finished.
			if (!this.client.IsConnected)
			{
				return;
			}
			if (sampleTask != null && !sampleTask.IsCompleted)
			{
				return;
			}
			byte triggerMode;
			byte triggerChannelType;
			//下载轴号＋通道功能代码
			foreach (var item in analogChannels)
			{
				this.SetChannel(item);
			}
			foreach (var item in digitalChannels)
			{
				this.SetChannel(item);
			}
			// Cleared so SingelSample or InitPackageLength can set it again from the current
			// digital channel selection.
			this._enableDigitalChannel = false;
			//设置采样频率
			SetSampleInterval(sample.SelectedSampleRating);
			if (trigger.SelectedTriggerSource0.Value < TriggerViewModel.ChannelTriggerSource.Value)
			{
				triggerMode = (byte)TriggerModeEnum.Immediately;
				triggerChannelType = (byte)trigger.SelectedTriggerSource1.Value;
			}
			else if (trigger.SelectedTriggerSource1.Value < 512) //模拟量通道				
			{
				triggerMode = (byte)TriggerModeEnum.AnalogChannel;
				triggerChannelType = (byte)trigger.SelectedTriggerSource1.Value;
			}
			else
			{
				triggerMode = (byte)TriggerModeEnum.DigitalChannel;
				triggerChannelType = (byte)(trigger.SelectedTriggerSource1.Value - 512);
			}
			// Packed with the same layout as in DownloadSampleConfig.
			byte triggerType = (byte)((trigger.SelectedTriggerMode.Value & 0xF) | ((trigger.SelectedTriggerSource0.Value - 1) << 4));

			//下载触发配置
			WriteUInt16(40453, (ushort)(triggerType << 8 | (triggerChannelType & 0x3F) | (byte)(triggerMode << 6)));
			//下载触发值
			WriteUInt16(40478, (ushort)(trigger.TriggerThreshold >> 16));
			WriteUInt16(40479, (ushort)trigger.TriggerThreshold);
			//下载触发位置
			if (driverInfo.SupportPositionTrigger)
			{
				WriteUInt16(40560, trigger.Position);
			}

			// A mode matching none of the three branches returns after the configuration writes
			// with no task started.
			if (sample.SelectedSampleMode == SampleMode.SingleFrame)
			{
				// For single-frame and low-precision modes sampleTask holds the ContinueWith task,
				// which writes 7918 to 40474 after the worker ends, whether it finished, threw or
				// was cancelled before starting; Sample's running check therefore also waits for
				// that write.
				this.sampleTask = Task.Factory.StartNew(() =>
				{
					bool owned;
					// Initial ownership is requested; if a mutex with that name already exists,
					// owned is false and the task proceeds anyway, since the constructor does not
					// wait. It is released only when owned, on this same worker thread.
					Mutex mutex = new Mutex(true, MainViewModel.MutexName, out owned);
					try
					{
						// Repeats single captures while the sample view model asks for continuous
						// capture; cancellation is checked before each pass, and each pass writes
						// 7099 to 40474 again.
						do
						{
							if (cancellationToken.IsCancellationRequested)
							{
								return;
							}
							Thread.Sleep(20); //测试发现：发送命令后20ms，不然SetTrg失败				
							//发送命令，开始采样
							WriteUInt16(40474, 7099);
							SingelSample(analogChannels, digitalChannels, sample, trigger, scopeHost, progress, cancellationToken);

						} while (sample.Continuous && sample.IsContinuousEnable);
					}
					catch (Exception ex)
					{
						// Any exception ends the loop and is shown as a warning, so the task
						// itself completes normally.
						scopeHost.ShowWarning(ex.Message);
					}
					finally
					{
						if (owned)
						{
							mutex.ReleaseMutex();
						}
						mutex.Dispose();
					}
				}, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current).ContinueWith((t) =>
				{
					//执行完关闭采样任务           
					WriteUInt16(40474, 7918);
				});
			}
			else if (sample.SelectedSampleMode == SampleMode.MultipleFrameWithLowPrecision)
			{
				// This worker has no mutex or handler: an exception ends the task failed, and the
				// continuation still writes the closing value.
				this.sampleTask = Task.Factory.StartNew(() =>
				{
					MutilSample(analogChannels, digitalChannels, sample, scopeHost, cancellationToken);

				}, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current).ContinueWith((t) =>
				{
					//执行完关闭采样任务                 
					WriteUInt16(40474, 7918);
				});
			}
			else if (sample.SelectedSampleMode == SampleMode.MultipleFrameWithHighPrecision)
			{
				// Must run before the task because it fills the frame-size fields and resets the
				// device read position; with no enabled channel it returns 0 and no task starts.
				if (InitPackageLength(analogChannels, digitalChannels) < 1)
				{
					return;
				}

				//触发采样
				WriteUInt16(40474, 6826);
				// Here the closing write sits in finally inside the worker, so sampleTask is the
				// worker itself.
				this.sampleTask = Task.Factory.StartNew(() =>
				{
					bool owned;
					Mutex mutex = new Mutex(true, MainViewModel.MutexName, out owned);
					try
					{
						//从缓冲区读取数据
						HighPercisionScopeMutilSample(analogChannels, digitalChannels, sample, scopeHost, cancellationToken);
					}
					catch (BufferIsFullException ex)
					{
						// A full device buffer is shown to the user; any other failure is only
						// traced.
						scopeHost.ShowWarning(ex.Message);
					}
					catch (Exception ex)
					{
						Trace.TraceError(ex.ToString());
					}
					finally
					{
						if (owned)
						{
							mutex.ReleaseMutex();
						}
						mutex.Dispose();
						//关闭采样线程                      
						WriteUInt16(40474, 7918);
					}
				}, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
				return;
			}
		}

		/// <summary>
		/// Releases nothing and neither stops nor waits for sampleTask.
		/// </summary>
		public void Dispose()
		{
		}

		private void SingelSample(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, SampleViewModel sample, TriggerViewModel trigger, IOscilloScopeHost scopeHost, IProgress<double> progress, CancellationToken cancellationToken)
		{
			// Reads one captured frame: works out bytes per row from the enabled channels, waits
			// for the device state bit, reads the frame buffer in packages from 0x4000, then
			// decodes rows and hands all points to the host in one AddPoints call.
			int totalChannelCount = this.supportAnalogChannelCount + this.supportDigitalChannelCount;
			int[] allChannelTypes = new int[totalChannelCount];
			bool[] is32Bit = new bool[this.supportAnalogChannelCount];
			Dictionary<int, List<int>> analogDic = new Dictionary<int, List<int>>();
			Dictionary<int, List<int>> digitalDic = new Dictionary<int, List<int>>();

			#region 计算总包长、总采样点数
			// Expects both lists to hold at least as many entries as the driver supports, in
			// channel order; the dictionaries are keyed by each view model's Index.
			for (var i = 0; i < this.supportAnalogChannelCount; i++)
			{
				allChannelTypes[i] = analogChannels[i].SelectedChannelFunction.Number;
				is32Bit[i] = analogChannels[i].Is32Bit;
				analogDic[analogChannels[i].Index] = new List<int>(512);
			}
			for (var i = this.supportAnalogChannelCount; i < totalChannelCount; i++)
			{
				allChannelTypes[i] = digitalChannels[i - this.supportAnalogChannelCount].SelectedChannelFunction.Number;
				digitalDic[digitalChannels[i - supportAnalogChannelCount].Index] = new List<int>(512);
			}
			// Bytes per row: 4 per enabled 32-bit analog channel, 2 per enabled 16-bit one, plus 2
			// once if any digital channel is enabled. Example: two 16-bit and one 32-bit analog
			// channel with digital enabled gives 2 + 2 + 4 + 2 = 10.
			int totalChannelLengh = 0;
			for (var i = 0; i < this.supportAnalogChannelCount; i++)
			{
				if (allChannelTypes[i] > 0)
				{
					totalChannelLengh += (is32Bit[i] ? 4 : 2);
				}
			}
			// Stops at the first enabled digital channel because all digital channels share one
			// 16-bit word per row.
			for (var i = 0; i < this.supportDigitalChannelCount; i++)
			{
				if (digitalChannels[i].SelectedChannelFunction.Number > 0)
				{
					totalChannelLengh += 2;
					this._enableDigitalChannel = true;
					break;
				}
			}
			// With nothing enabled there is no row layout, so nothing is read.
			if (totalChannelLengh == 0)
			{
				return;
			}

			// Treated as a count of 16-bit registers in the frame buffer, with 600 as the floor.
			ushort pointCount = this.ReadUInt16(40477);
			if (pointCount < 600)
			{
				pointCount = 600;
			}

			// Example: 600 registers give 1200 bytes; at 10 bytes per row that is 120 rows, and
			// totalByteLengh then becomes 120 * 10 / 2 = 600. A partial row at the end is dropped,
			// and from here totalByteLengh counts registers, not bytes.
			int totalByteLengh = pointCount * 2;
			int rowCount = totalByteLengh / totalChannelLengh;//采样点数量 = 总包数 ÷ 每个采样帧的大小    
			totalByteLengh = rowCount * totalChannelLengh / 2;

			#endregion
			//启动采样        
			ushort sampleInterval = this.ReadUInt16(40475);
			// Timeout in ms: singleFrameSampleInterval times the interval register, divided by
			// 1000, times rows, plus 3000; e.g. 125 * 8 / 1000 * 120 + 3000 = 3120.
			int waitTimeout = (int)(this.singleFrameSampleInterval * sampleInterval / 1000 * rowCount + 3000);
			// Second trigger source in the low byte, trigger mode in the high byte; a positive
			// result lifts QueryState's time limit, so the wait then ends only on the state bit or
			// cancellation.
			short triggerStatus = (short)((trigger.SelectedTriggerSource1.Value & 0xFF) | (((trigger.SelectedTriggerMode.Value & 0xFF) << 8)));
			if (!QueryState(1, waitTimeout, triggerStatus, cancellationToken))
			{
				return;
			}
			// Package size in registers: register 40536 with a floor of 64 when continuous
			// sampling is supported, otherwise 64; driver codes 20480 and 28672 always use 16.
			int defaultSampleLengthPerPackage;
			if (this.driverInfo.SupportContinueSample)
			{
				defaultSampleLengthPerPackage = this.ReadUInt16(40536);
				defaultSampleLengthPerPackage = defaultSampleLengthPerPackage < 64 ? 64 : defaultSampleLengthPerPackage;
			}
			else
			{
				defaultSampleLengthPerPackage = 64;
			}

			if (20480 == this.driverSeriesCode || 28672 == this.driverSeriesCode)
			{
				defaultSampleLengthPerPackage = 16;
			}

			//一共有多少批次
			int cycle = 0;

			// Ceiling division: 600 registers in packages of 64 gives 9 full packages plus 24
			// left, so cycle is 10.
			if (totalByteLengh % defaultSampleLengthPerPackage > 0)
			{
				cycle = totalByteLengh / defaultSampleLengthPerPackage + 1;
			}
			else
			{
				cycle = totalByteLengh / defaultSampleLengthPerPackage;
			}
			// Two bytes per register, so a read starting at register batch lands at byte offset 2
			// * batch.
			byte[] allBuffer = new byte[pointCount * 2];
			byte[] buffer = new byte[4096];
			uint readCount;
			//用来标记第几批采样数据
			int batch = 0;
			//每次采样点大小
			int p_Length = 0;

			for (int i = 0; i < cycle; i++)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}
				if (!this.client.IsConnected)
				{
					return;
				}
				//累积数量
				if ((i + 1) * defaultSampleLengthPerPackage <= totalByteLengh)
				{
					p_Length = defaultSampleLengthPerPackage;
				}
				else
				{
					// The last package takes what remains; in the example the tenth reads 600 -
					// 576 = 24 registers.
					p_Length = totalByteLengh - i * defaultSampleLengthPerPackage;
				}
				// batch counts registers already requested. A reply of the wrong size leaves that
				// slice zero, but batch still advances so later slices keep their place.
				readCount = this.Read((ushort)(16384 + batch), p_Length, buffer);//0x4000

				if (readCount == p_Length * 2)
				{
					Array.Copy(buffer, 0, allBuffer, 2 * batch, readCount);
				}
				// Progress reaches 1.0 on the last package; the 10 ms pause spaces out successive
				// block reads.
				progress.Report((i + 1.0) / cycle);
				batch += p_Length;
				Thread.Sleep(10);
			}
			ArraySegment<byte> segment = new ArraySegment<byte>(allBuffer);

			// Rows decode in channel order, big-endian: 32-bit channels take four bytes as a raw
			// int, 16-bit ones two bytes sign-extended through short, and disabled analog channels
			// take no bytes.
			for (int i = 0; i < rowCount; i++)
			{
				int value;
				for (int j = 0; j < this.supportAnalogChannelCount; j++)
				{
					if (allChannelTypes[j] > 0)
					{
						if (is32Bit[j])
						{
							value = segment.Array[segment.Offset] << 24 | segment.Array[segment.Offset + 1] << 16 | segment.Array[segment.Offset + 2] << 8 | segment.Array[segment.Offset + 3];
							segment = new ArraySegment<byte>(segment.Array, segment.Offset + 4, segment.Array.Length - segment.Offset - 4);
						}
						else
						{
							value = (short)(segment.Array[segment.Offset] << 8 | segment.Array[segment.Offset + 1]);
							segment = new ArraySegment<byte>(segment.Array, segment.Offset + 2, segment.Array.Length - segment.Offset - 2);
						}
						analogDic[analogChannels[j].Index].Add(value);
					}
				}
				if (this._enableDigitalChannel)
				{
					// The digital word is unsigned; bit k belongs to the k-th digital channel,
					// counting disabled ones too. Example: 0x0005 gives 1 to digital channels 0
					// and 2, where enabled.
					value = segment.Array[segment.Offset] << 8 | segment.Array[segment.Offset + 1];
					segment = new ArraySegment<byte>(segment.Array, segment.Offset + 2, segment.Array.Length - segment.Offset - 2);
					int k = 0;
					for (var j = this.supportAnalogChannelCount; j < totalChannelCount; j++)
					{
						if (allChannelTypes[j] > 0)
						{
							digitalDic[digitalChannels[j - this.supportAnalogChannelCount].Index].Add(value >> k & 1);
						}
						k++;
					}
				}
			}
			// Points reach the host only after the whole frame is read and decoded; any early
			// return above sends none.
			scopeHost.AddPoints(analogDic, digitalDic);
		}

		/// <summary>
		/// Polls register 40468 every 200 ms until every bit of askState is set (true),
		/// cancellation is requested (false) or waitTime ms pass (false); a positive triggerSource
		/// removes the time limit. Subtracting TickCount values keeps giving elapsed time across
		/// the counter's wraparound.
		/// </summary>
		private bool QueryState(short askState, int waitTime, short triggerSource, CancellationToken cancellationToken)
		{
			bool pass = false;
			int tickCount = Environment.TickCount;
			while (Environment.TickCount - tickCount < waitTime || triggerSource > 0)
			{
				ushort state = this.ReadUInt16(40468);
				if ((state & askState) == askState)
				{
					pass = true;
					break;
				}
				else if (cancellationToken.IsCancellationRequested)
				{
					break;
				}
				Thread.Sleep(200);
			}
			return pass;
		}

		/// <summary>
		/// Live low-precision mode: each pass reads the channel registers at 40480, where every
		/// analog channel takes a 4-byte slot whatever its width, then the digital bits from 40494,
		/// until disconnection, cancellation or a short read.
		/// </summary>
		private void MutilSample(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, SampleViewModel sample, IOscilloScopeHost scopeHost, CancellationToken cancellationToken)
		{
			// Example: 4 analog channels give 16 bytes, read as 8 registers.
			int totalChannelLengh = supportAnalogChannelCount * 4;
			bool[] is32BitArray = new bool[supportAnalogChannelCount];
			for (int i = 0; i < supportAnalogChannelCount; i++)
			{
				is32BitArray[i] = analogChannels[i].Is32Bit;
			}
			if (totalChannelLengh == 0 || supportAnalogChannelCount == 0)
			{
				return;
			}
			ushort[] analogFunctionCodes = new ushort[supportAnalogChannelCount];
			for (int i = 0; i < supportAnalogChannelCount; i++)
			{
				analogFunctionCodes[i] = analogChannels[i].SelectedChannelFunction.Number;
			}
			ushort[] digitalFunctionCodes = new ushort[supportDigitalChannelCount];
			for (int i = 0; i < supportDigitalChannelCount; i++)
			{
				digitalFunctionCodes[i] = digitalChannels[i].SelectedChannelFunction.Number;
			}
			byte[] buffer = new byte[255];
			int readLength = totalChannelLengh / 2;
			while (this.client.IsConnected && !cancellationToken.IsCancellationRequested)
			{
				uint readcount = this.Read(40480, readLength, buffer);
				ArraySegment<byte> segment = new ArraySegment<byte>(buffer);
				// A reply short of the full byte count ends sampling.
				if (readcount != totalChannelLengh)
				{
					break;
				}
				for (int i = 0; i < supportAnalogChannelCount; i++)
				{
					int value;
					if (is32BitArray[i])
					{
						value = segment.Array[segment.Offset] << 24 | (segment.Array[segment.Offset + 1]) << 16 | (segment.Array[segment.Offset + 2]) << 8 | (segment.Array[segment.Offset + 3]);
					}
					else
					{
						// A 16-bit channel takes the last two bytes of its slot, sign-extended
						// through short.
						value = (short)((segment.Array[segment.Offset + 2]) << 8 | (segment.Array[segment.Offset + 3]));
					}
					// Disabled channels are decoded but not sent; their slot is still skipped
					// below so later channels stay aligned.
					if (analogFunctionCodes[i] > 0)
					{
						scopeHost.AddPoint(analogChannels[i].Index, value, true);
					}
					segment = new ArraySegment<byte>(segment.Array, segment.Offset + 4, segment.Array.Length - segment.Offset - 4);
				}
				// The selected interval, truncated to whole ms, is the pause between polls.
				Thread.Sleep((int)sample.SelectedSampleRating);
				if (supportDigitalChannelCount != 0)
				{
					// Bit i of register 40494 is digital channel i, sent only for channels with a
					// nonzero code.
					int value = this.ReadUInt16(40494);
					for (int i = 0; i < supportDigitalChannelCount; i++)
					{
						if (digitalFunctionCodes[i] > 0)
						{
							scopeHost.AddPoint(digitalChannels[i].Index, (value >> i) & 1, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// 初始化包长度等参数
		/// </summary>
		private int InitPackageLength(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannel)
		{
			// 初始化连续采样数据长度等参数		
			int iChannelCount = 0;
			// 一个采样点对应的数据寄存器数

			for (int iIndex = 0; iIndex < supportAnalogChannelCount; iIndex++)
			{
				// Registers per point: 2 per enabled 32-bit analog channel, 1 per enabled 16-bit
				// one, plus 1 if any digital channel is enabled; this must match the layout
				// HighPercisionScopeMutilSample decodes.
				if (analogChannels[iIndex].SelectedChannelFunction.Number != 0)
				{
					if (analogChannels[iIndex].Is32Bit)
					{
						iChannelCount += 2;
					}
					else
					{
						iChannelCount++;
					}
				}
			}

			for (int index = 0; index < digitalChannel.Count; index++)
			{
				if (digitalChannel[index].SelectedChannelFunction.Number != 0)
				{
					iChannelCount++;
					this._enableDigitalChannel = true;
					break;
				}
			}

			m_iRegLengthPerPoint = iChannelCount;

			if (m_iRegLengthPerPoint == 0)
			{
				return 0;
			}

			// Frame size is the package length from 40536 rounded down to whole points; e.g. 64
			// registers at 3 per point gives 21 points and 63 registers, which is written to
			// 40530.
			ushort defaultSampleLengthPerPackage = this.ReadUInt16(40536);
			m_iPointCountPerGiantFrame = defaultSampleLengthPerPackage / m_iRegLengthPerPoint;
			m_iRegLengthPerGiantFrame = m_iPointCountPerGiantFrame * m_iRegLengthPerPoint;

			//初始化连续采样数据长度等参数				
			this.WriteUInt16(40530, Convert.ToUInt16(m_iRegLengthPerGiantFrame));//采样包总长度

			//清除已读累积量
			m_uReadRegTotal = 0;
			// The read total restarts at 0 here and in register 40528, which
			// GetValidateDataRegCount later writes with the advancing total.
			this.WriteUInt32(40528, Convert.ToUInt16(m_uReadRegTotal));
			// Sample treats anything below 1 as nothing to sample.
			return m_iRegLengthPerPoint;
		}

		/// <summary>
		/// 读取有效数据寄存器数量
		/// </summary>
		/// <returns></returns>
		private int GetValidateDataRegCount(uint uDataPointIndex)
		{
			// Sends the 32-bit read position as four big-endian bytes, two registers at 40528, and
			// reads one register from 40532 in the same exchange; position 0x00010203 goes out as
			// 00 01 02 03.
			byte[] arWriteBuffer = new byte[4];
			arWriteBuffer[0] = Convert.ToByte(uDataPointIndex >> 24 & 0xFF);
			arWriteBuffer[1] = Convert.ToByte(uDataPointIndex >> 16 & 0xFF);
			arWriteBuffer[2] = Convert.ToByte(uDataPointIndex >> 8 & 0xFF);
			arWriteBuffer[3] = Convert.ToByte(uDataPointIndex & 0xFF);
			byte[] arReadBuffer = new byte[2];

			uint readCount = this.WriteAndRead(40528, 2, arWriteBuffer, 40532, 1, arReadBuffer);
			// A reply that is not exactly two bytes counts as 0 available registers.
			if (readCount != 2)
			{
				return 0;
			}
			// Big-endian: bytes 0x01 0x02 give 258.
			return arReadBuffer[0] << 8 | arReadBuffer[1];
		}

		/// <summary>
		/// 读有效数据
		/// </summary>
		/// <param name="uDataPointIndex"></param>
		/// <param name="iDataRegCount"></param>
		/// <param name="buffer"></param>
		/// <returns></returns>
		private int ReadValidateData(uint uDataPointIndex, int iDataRegCount, byte[] buffer)
		{
			//读轴号＋模拟量号
			byte[] arWriteBuffer = new byte[4];
			arWriteBuffer[0] = Convert.ToByte(uDataPointIndex >> 24 & 0xFF);
			arWriteBuffer[1] = Convert.ToByte(uDataPointIndex >> 16 & 0xFF);
			arWriteBuffer[2] = Convert.ToByte(uDataPointIndex >> 8 & 0xFF);
			arWriteBuffer[3] = Convert.ToByte(uDataPointIndex & 0xFF);
			// Writes the position as GetValidateDataRegCount does and reads iDataRegCount
			// registers from 0x4000 in one exchange; any byte count other than iDataRegCount * 2
			// returns 0.
			uint readCount = this.WriteAndRead(40528, 2, arWriteBuffer, 0x4000, iDataRegCount, buffer);
			if (readCount != iDataRegCount * 2)
			{
				return 0;
			}
			return iDataRegCount;
		}

		/// <summary>
		/// 采样
		/// </summary>
		/// <returns></returns>
		private void HighPercisionScopeMutilSample(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannel, SampleViewModel sample, IOscilloScopeHost scopeHost, CancellationToken cancellationToken)
		{
			// Needs InitPackageLength to have set the frame fields; each frame holds
			// m_iPointCountPerGiantFrame points of m_iRegLengthPerPoint registers.
			int iChannelCount = supportAnalogChannelCount + supportDigitalChannelCount;

			#region 计算总包长、总采样点数

			// 通道功能码
			int[] arChannelType = new int[iChannelCount];
			bool[] is32Bits = new bool[supportAnalogChannelCount];
			for (int i = 0; i < supportAnalogChannelCount; i++)
			{
				arChannelType[i] = analogChannels[i].SelectedChannelFunction.Number;
				is32Bits[i] = analogChannels[i].Is32Bit;
			}
			for (int i = supportAnalogChannelCount; i < iChannelCount; i++)
			{
				arChannelType[i] = digitalChannel[i - supportAnalogChannelCount].SelectedChannelFunction.Number;
			}
			int iDataRegCount = m_iRegLengthPerGiantFrame;
			int iPointCount = m_iPointCountPerGiantFrame;
			int iByteCount = iDataRegCount * 2;
			m_iScopeFrameTotal = iDataRegCount / m_iRegLengthPerPoint;
			#endregion

			#region 处理数据

			// Counts polls reporting 0 available registers since the last full frame; more than 10
			// stops sampling through the host. Partial counts below a frame do not add to it.
			int errorCount = 0;
			byte[] arrPkgBuffer = new byte[iByteCount];
			//等待时间为采样间隔    
			int sampleInterval = (int)sample.SelectedSampleRating;
			//采样间隔最小为10毫秒
			if (sampleInterval < 10)
			{
				sampleInterval = 10;
			}
			while (!cancellationToken.IsCancellationRequested)
			{
				if (!this.client.IsConnected)
				{
					return;
				}
				if (errorCount > 10)
				{
					scopeHost.StopSample();
					return;
				}
				var validateDataRegCount = GetValidateDataRegCount(m_uReadRegTotal);
				// 0xFFFF counts as a full device buffer; the exception leaves both loops and
				// reaches Sample's handler, which shows the message.
				if (validateDataRegCount == 0xFFFF)
				{
					Trace.TraceError("Buffer is full : {0}.", validateDataRegCount);
					throw new BufferIsFullException("缓冲区已满，请减少采样通道或增加采样间隔");
				}
				if (validateDataRegCount == 0)
				{
					errorCount++;
				}

				// Waits one interval until at least a whole frame is buffered.
				if (validateDataRegCount < iDataRegCount)
				{
					Thread.Sleep(sampleInterval);
					continue;
				}

				// Once a frame is ready, frames are read back to back without asking the count
				// again, and a short read returns to the outer poll. After each frame
				// m_uReadRegTotal grows by the frame size, even if cancellation stopped decoding
				// midway, so the next request starts past it.
				while (!cancellationToken.IsCancellationRequested)
				{
					// Reset here, so only consecutive empty polls count.
					errorCount = 0;
					Thread.Sleep(1);
					//读Validate个数据             
					int codeLength = ReadValidateData(m_uReadRegTotal, iDataRegCount, arrPkgBuffer);
					var arraryBuffer = new ArraySegment<byte>(arrPkgBuffer);
					if (iDataRegCount != codeLength)
					{
						break;
					}
					//分离各个数据
					for (int index = 0; index < iPointCount; index++)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							break;
						}
						int value;
						for (int g = 0; g < supportAnalogChannelCount; g++)
						{
							// Disabled analog channels take no bytes here, matching
							// InitPackageLength's count.
							if (arChannelType[g] <= 0)
							{
								continue;
							}

							if (is32Bits[g])
							{
								value = arraryBuffer.Array[arraryBuffer.Offset] << 24 | (arraryBuffer.Array[arraryBuffer.Offset + 1]) << 16 | (arraryBuffer.Array[arraryBuffer.Offset + 2]) << 8 | (arraryBuffer.Array[arraryBuffer.Offset + 3]);
								arraryBuffer = new ArraySegment<byte>(arraryBuffer.Array, arraryBuffer.Offset + 4, arraryBuffer.Array.Length - arraryBuffer.Offset - 4);
							}
							else
							{
								// 16-bit values are sign-extended through short; 32-bit ones above
								// are taken as raw ints.
								value = (short)((arraryBuffer.Array[arraryBuffer.Offset]) << 8 | (arraryBuffer.Array[arraryBuffer.Offset + 1]));
								arraryBuffer = new ArraySegment<byte>(arraryBuffer.Array, arraryBuffer.Offset + 2, arraryBuffer.Array.Length - arraryBuffer.Offset - 2);
							}

							scopeHost.AddPoint(analogChannels[g].Index, value, true);
						}

						if (this._enableDigitalChannel)
						{
							// Unsigned digital word; offset is the digital channel's position,
							// counting disabled channels too.
							value = (arraryBuffer.Array[arraryBuffer.Offset] << 8 | arraryBuffer.Array[arraryBuffer.Offset + 1]);
							arraryBuffer = new ArraySegment<byte>(arraryBuffer.Array, arraryBuffer.Offset + 2, arraryBuffer.Array.Length - arraryBuffer.Offset - 2);
							int offset = 0;
							for (var g = supportAnalogChannelCount; g < iChannelCount; g++)
							{
								if (arChannelType[g] > 0)
								{
									scopeHost.AddPoint(digitalChannel[g - supportAnalogChannelCount].Index, (value >> offset) & 1, false);
								}
								offset++;
							}
						}
					}

					//增加已读完的数据寄存器数
					m_uReadRegTotal += (uint)iDataRegCount;
				}
			}
			#endregion
		}

		public void Wait(int delay)
		{
			// Blocks up to delay ms and does nothing if no task was started. For single-frame and
			// low-precision modes it waits on the continuation, so the closing register write is
			// included; a failed task comes back as AggregateException.
			this.sampleTask?.Wait(delay);
		}
	}
}
