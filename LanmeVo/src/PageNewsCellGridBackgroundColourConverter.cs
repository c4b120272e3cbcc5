using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanmeVo
{
    //------------------------------------------------------------------------------------------------
	// Class to convert an email id to one or the other of two colours, used as the background
	// colour of the grid cell for an email in PageNews.
    //------------------------------------------------------------------------------------------------
	public class PageNewsCellGridBackgroundColourConverter : IValueConverter
	{
		//----------------------------------------------------------------------------------------
		// Convert.
		//
		// Inputs:
		//
		// value Source data : the email id.
		// targetType        : N/A.
		// parameter         : N/A.
		// language/culture  : N/A.
		//
		// Returns:
		//
		// object            : A colour, determined from the given input.
		//----------------------------------------------------------------------------------------
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Color c;

			// Equals is called on the stored push id rather than on value, so a null value does
			// not throw here. The value must match that id in type as well as content to get the
			// push colour.
			if ( PageNews.is_push_email_id.Equals(value) )
				c = cl_globals.cp_c_push_background;
			else
				c = cl_globals.cp_c_list;

			return c;
		}

		/// <summary>
		/// This overload takes the language as a string and must give the same colour as the
		/// CultureInfo version, so change both together.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, string language)
		{
			Color c;
			
			if ( PageNews.is_push_email_id.Equals(value) )
				c = cl_globals.cp_c_push_background;
			else
				c = cl_globals.cp_c_list;
			
			return c;
		}

		/// <summary>
		/// Only one-way bindings are supported. A binding that writes back through this converter
		/// throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		
		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			throw new NotSupportedException();
		}
	}
}
