/*
 * Fires a bullet prefab from this object's position when the player's Shoot button is pressed
 * during a running game, at most once every 1.5 seconds. The bullet gets an impulse along this
 * transform's forward axis and takes its x and y angles, with z fixed at -90.
 */
using UnityEngine;

public class TrainShooting : MonoBehaviour
{
    Transform firePoint;

    [SerializeField] int playerNumber = 1;
    [SerializeField] GameObject bulletPrefab;
    [SerializeField] float bulletSpeed = 20f;

    float timeSpawnBullet;

    [SerializeField] GameBehaviour gameBehaviour;

    private void Start()
    {
        firePoint = transform;
    }

    private void Update()
    {
        // The timer keeps counting between shots, so the first shot is available 1.5 seconds after
        // Update starts running.
        timeSpawnBullet = timeSpawnBullet + Time.deltaTime;

        if (gameBehaviour.gameHasStarted == true && gameBehaviour.gameHasEnded == false 
            && Input.GetButtonDown("Player_" + playerNumber.ToString() + "_Shoot") && timeSpawnBullet > 1.5f)
        {
            Shoot();

            timeSpawnBullet = 0;
        }
    }

    void Shoot()
    {
        GameObject bullet = Instantiate(bulletPrefab, transform.position, Quaternion.identity);
        bullet.GetComponent<Rigidbody>().AddForce(firePoint.forward * bulletSpeed, ForceMode.Impulse);

        bullet.transform.eulerAngles = new Vector3(firePoint.transform.eulerAngles.x, firePoint.transform.eulerAngles.y, -90);
    }

    /// <summary>
    /// Any collision destroys the object carrying this component.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        Destroy(gameObject);
    }
}
