/*
 * Sequential-layout structs that mirror native FFmpeg structures for interop, so each field's
 * order and type must match the native definition exactly. Native strings appear as sbyte
 * pointers, other structures as typed pointers, and untyped addresses as IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace FFmpeg.AutoGen
{
	/// <summary>
	/// Reordering, adding or removing fields shifts every later offset and breaks marshalling
	/// against the native layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct AVBitStreamFilter
	{
		public sbyte* name;

		public int priv_data_size;

		public IntPtr filter;

		public IntPtr close;

		/// <summary>
		/// Pointer to the same struct type, so instances can be chained.
		/// </summary>
		public AVBitStreamFilter* next;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct AVBufferRef
	{
		public AVBuffer* buffer;

		public sbyte* data;

		public int size;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct AVBufferSinkParams
	{
		public AVPixelFormat* pixel_fmts;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct AVCPBProperties
	{
		public int max_bitrate;

		public int min_bitrate;

		public int avg_bitrate;

		public int buffer_size;

		/// <summary>
		/// Unsigned 64-bit field, unlike the signed int fields above it.
		/// </summary>
		public ulong vbv_delay;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct AVChapter
	{
		public int id;

		public AVRational time_base;

		public long start;

		public long end;

		public AVDictionary* metadata;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct AVClass
	{
		public sbyte* class_name;

		public IntPtr item_name;

		public AVOption* option;

		public int version;

		public int log_level_offset_offset;

		public int parent_log_context_offset;

		public IntPtr child_next;

		public IntPtr child_class_next;

		public AVClassCategory category;

		public IntPtr get_category;

		public IntPtr query_ranges;
	}
}
