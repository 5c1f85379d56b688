/*
 * Pairs an absence status id with the count of records that have it.
 */
namespace VelnoZa.Models
{
  public  class RetiradoRotaStatusAusencia
    {
      public int ID_STATUS_AUSENCIA { get; set; }     
      public int TOTAL_STATUS_AUSENCIA { get; set; } 
    }
}
